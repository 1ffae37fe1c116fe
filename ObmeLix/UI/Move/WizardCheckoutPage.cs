/*
 * Wizard page that lists the files referencing the items being moved and, on Next, checks all of
 * them out in the background so their references can be rewritten later. The description changes
 * when there are none.
 */
using System.Linq;
using System.Windows.Controls;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// WizardCheckoutPage.xaml の相互作用ロジック（移動するファイルを参照しているファイルのチェックアウト）
    /// </summary>
    public partial class WizardCheckoutPage : WizardBasePage
    {
        public WizardCheckoutPage(WizardWindow window, int index)
            : base(window, index)
        {
            InitializeComponent();

            DataContext = new WizardListViewModel(this, "参照元ファイルのチェックアウト",
                () => Window.UsedItems.Any()
                    ? string.Format("下記のファイルは{0}するファイルを参照しています。チェックアウトして参照先を書き換えます。", CommandName)
                    : "参照元のファイルはありません。",
                () => Window.UsedItems.Select(item => new MutexDetailListItem(item)));
        }

        protected override ListView ListView
        {
            get { return listview; }
        }

        /// <summary>
        /// スキップすると参照先を書き換えない
        /// </summary>
        public override bool HasSkipButton
        {
            get { return true; }
        }

        public override void OnNextButton(Frame frame, Page nextpage)
        {
            // Window.UsedItems is read inside the work function, so it is evaluated on the worker
            // thread when the work runs, not when the button is pressed.
            RunWorker(frame, nextpage, () => mutexmgr.Checkout(Window.UsedItems.ToArray(), bgworker));
        }
    }
}
