using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    public partial class CheckinWindow : BaseCommandOptionWindow
    {
        /// <summary>
        /// 作業フォルダーのファイルをコメント付きで共有フォルダーへチェックインするダイアログ
        /// </summary>
        public CheckinWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
            InitializeComponent();
            this.DataContext = new CheckinViewModel(this, paths);
        }

        public CheckinWindow(Window parent, MutexItem[] items)
            : base(parent, items)
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.DataContext = new CheckinViewModel(this, items);
        }

        /// <summary>
        /// 各ファイルのアップロード前に呼ばれ、開いているファイルを閉じます。
        /// </summary>
        public Action<MutexItem> FileCloseEvent { set { mutexmgr.PreFileTransferEvent = value; } }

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
                var viewmodel = e.Argument as CheckinViewModel;
                if (viewmodel == null) return;

                e.Result = false;
                e.Cancel = false;

                // 一覧のアイテム（参照・関連ファイルを含む）すべてを、コメントを付けてチェックイン
                if (mutexmgr.Checkin(viewmodel.ViewCollection.Select(item => item.Item).ToArray(), viewmodel.Comment, bgworker)) {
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

    public class CheckinViewModel : OptionCommandViewModel
    {
        public CheckinViewModel(CheckinWindow window, MutexItem[] items)
            : base(window, items)
        {
        }

        public CheckinViewModel(CheckinWindow window, string[] paths)
            : base(window, paths)
        {
        }

        public override string WindowTitle {
            get {
                return "チェックイン";
            }
        }

        protected override MutexCmdType CommandType {
            get {
                return MutexCmdType.eCheckin;
            }
        }
    }
}
