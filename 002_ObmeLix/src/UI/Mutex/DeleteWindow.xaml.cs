using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    public partial class DeleteWindow : BaseCommandOptionWindow
    {
        /// <summary>
        /// 管理ファイル・フォルダーを削除するダイアログ。削除したファイルはごみ箱に残ります。
        /// </summary>
        public DeleteWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
            InitializeComponent();
            this.DataContext = new DeleteViewModel(this, paths);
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
            // 削除は確認してから実行
            if (!Message.ShowQuestion(this, "選択アイテムを削除します。よろしいですか？", true)) {
                return;
            }

            Execute();
        }

        protected override void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try {
                var viewmodel = e.Argument as DeleteViewModel;
                if (viewmodel == null) return;

                e.Result = false;
                e.Cancel = false;

                // 一覧のアイテム（参照・関連ファイルを含む）すべてを、コメントを付けて削除
                if (mutexmgr.Delete(viewmodel.ViewCollection.Select(item => item.Item).ToArray(), viewmodel.Comment, bgworker)) {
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

    public class DeleteViewModel : OptionCommandViewModel
    {
        public DeleteViewModel(DeleteWindow window, string[] paths)
            : base(window, paths)
        {
        }

        public override string WindowTitle {
            get {
                return "削除";
            }
        }

        protected override MutexCmdType CommandType {
            get {
                return MutexCmdType.eDelete;
            }
        }
    }
}
