/*
 * Wizard page that checks in the referencing files the user has checked out, after their
 * references were rewritten. It lists them and, on Next, runs MutexManager.Checkin in the
 * background with a comment naming the command.
 */
using System.Linq;
using System.Windows.Controls;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// WizardCheckinPage.xaml の相互作用ロジック（参照先を書き換えたファイルのチェックイン）
    /// </summary>
    public partial class WizardCheckinPage : WizardBasePage
    {
        public WizardCheckinPage(WizardWindow window, int index)
            : base(window, index)
        {
            InitializeComponent();

            DataContext = new WizardListViewModel(this, "参照元ファイルのチェックイン",
                () => "参照先を書き換えた下記のファイルをチェックインします。",
                () => CheckedOutUsedItems.Select(item => new MutexDetailListItem(item)));
        }

        protected override ListView ListView
        {
            get { return listview; }
        }

        /// <summary>
        /// 移動の後は戻れない
        /// </summary>
        public override bool HasPreviousButton
        {
            get { return false; }
        }

        public override bool HasSkipButton
        {
            get { return true; }
        }

        public override void OnNextButton(Frame frame, Page nextpage)
        {
            // The items and the comment are taken on the UI thread before the worker starts, so
            // the background call works on a fixed set. For example, with CommandName "移動" the
            // comment reads "移動による参照先の書き換え".
            var items = CheckedOutUsedItems;
            var comment = string.Format("{0}による参照先の書き換え", CommandName);
            RunWorker(frame, nextpage, () => mutexmgr.Checkin(items, comment, bgworker));
        }
    }
}
