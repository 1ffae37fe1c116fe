using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    public partial class CancelWindow : BaseCommandOptionWindow
    {
        // 他のユーザーのチェックアウトも取り消すか
        private bool force = false;

        /// <summary>
        /// チェックアウトを取り消すダイアログ
        /// </summary>
        public CancelWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
            InitializeComponent();
            this.DataContext = new CancelViewModel(this, paths);
        }

        public CancelWindow(Window parent, MutexItem[] items, bool force)
            : base(parent, items)
        {
            InitializeComponent();
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.force = force;
            this.DataContext = new CancelViewModel(this, items);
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
                var viewmodel = e.Argument as CancelViewModel;
                if (viewmodel == null) return;

                e.Result = false;
                e.Cancel = false;

                // 一覧のアイテム（参照・関連ファイルを含む）すべてが対象
                if (mutexmgr.CancelCheckout(viewmodel.ViewCollection.Select(item => item.Item).ToArray(), force, bgworker)) {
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

    public class CancelViewModel : OptionCommandViewModel
    {
        public CancelViewModel(CancelWindow window, MutexItem[] items)
            : base(window, items)
        {
        }

        public CancelViewModel(CancelWindow window, string[] paths)
            : base(window, paths)
        {
        }

        public override string WindowTitle {
            get {
                return "チェックアウトの取り消し";
            }
        }

        protected override MutexCmdType CommandType {
            get {
                return MutexCmdType.eCancelCheckout;
            }
        }
    }
}
