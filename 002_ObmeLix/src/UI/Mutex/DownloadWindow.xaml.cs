using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    public partial class DownloadWindow : BaseCommandOptionWindow
    {
        /// <summary>
        /// 最新のファイルを共有フォルダーから作業フォルダーへダウンロードするダイアログ
        /// </summary>
        public DownloadWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
            InitializeComponent();
            this.DataContext = new DownloadViewModel(this, paths);
        }

        public DownloadWindow(Window parent, MutexItem[] items)
            : base(parent, items)
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.DataContext = new DownloadViewModel(this, items);
        }

        protected override TextBox LogText {
            get {
                return logtext;
            }
        }

        protected override Button CancelButton {
            get {
                return cancelbtn;
            }
        }

        protected override ListView MutexListView {
            get {
                return listview;
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Execute();
        }

        protected override void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try {
                var viewmodel = e.Argument as DownloadViewModel;
                if (viewmodel == null) return;

                e.Result = false;
                e.Cancel = false;

                // 一覧のアイテム（参照・関連ファイルを含む）すべてが対象
                if (mutexmgr.Download(viewmodel.ViewCollection.Select(item => item.Item).ToArray(), bgworker)) {
                    e.Result = true;
                }

                if (this.bgworker.CancellationPending) {
                    e.Cancel = true;
                }

                Utility.Sleep(250);
            }
            catch (Exception ex) {
                Log.WriteLine(ex);
                Message.ShowError(this, ex.Message);
            }
        }
    }

    public class DownloadViewModel : OptionCommandViewModel
    {
        public DownloadViewModel(DownloadWindow window, MutexItem[] items)
            : base(window, items)
        {
        }

        public DownloadViewModel(DownloadWindow window, string[] paths)
            : base(window, paths)
        {
        }

        public override string WindowTitle {
            get {
                return "ダウンロード";
            }
        }

        protected override MutexCmdType CommandType {
            get {
                return MutexCmdType.eDownload;
            }
        }
    }
}
