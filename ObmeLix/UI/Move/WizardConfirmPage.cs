/*
 * Wizard page that confirms the operation. It lists the destination page's rows with the number of
 * referencing files to rewrite, and on Next it moves the files and then rewrites references in the
 * checked-out referencing files.
 */
using System.Windows.Controls;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// WizardConfirmPage.xaml の相互作用ロジック（移動を実行して、チェックアウトした参照元の参照先を書き換える）
    /// </summary>
    public partial class WizardConfirmPage : WizardBasePage
    {
        public WizardConfirmPage(WizardWindow window, int index)
            : base(window, index)
        {
            InitializeComponent();

            DataContext = new WizardListViewModel(this, "実行内容の確認",
                () => string.Format("下記のファイルの{0}を実行します。参照先を書き換えるファイル: {1} 件", CommandName, CheckedOutUsedItems.Length),
                () => Window.WizardDestViewModel.Collection);
        }

        protected override ListView ListView
        {
            get { return listview; }
        }

        public override void OnNextButton(Frame frame, Page nextpage)
        {
            var command = CommandName;
            // Because of &&, ReplaceReferences runs only after Move returned true. A failed move
            // leaves the references untouched, and the page shows the error.
            RunWorker(frame, nextpage, () => mutexmgr.Move(Window.MoveItems, command, bgworker, 0, 50)
                && mutexmgr.ReplaceReferences(CheckedOutUsedItems, Window.MoveItems, bgworker, 50, 100));
        }
    }
}
