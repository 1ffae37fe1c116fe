/*
 * Final page of the move wizard. It lists the wizard window's destination collection under a
 * completion message that includes the command name, and it offers only the Finish button.
 */
using System.Windows.Controls;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// WizardFinishPage.xaml の相互作用ロジック
    /// </summary>
    public partial class WizardFinishPage : WizardBasePage
    {
        public WizardFinishPage(WizardWindow window, int index)
            : base(window, index)
        {
            InitializeComponent();

            // Both delegates run only when the page loads, so the list shows the destination
            // collection as it stands at that time.
            DataContext = new WizardListViewModel(this, "完了",
                () => string.Format("下記のファイルの{0}が完了しました。", CommandName),
                () => Window.WizardDestViewModel.Collection);
        }

        protected override ListView ListView
        {
            get { return listview; }
        }

        public override bool HasPreviousButton
        {
            get { return false; }
        }

        public override bool HasNextButton
        {
            get { return false; }
        }

        public override bool HasFinishButton
        {
            get { return true; }
        }
    }
}
