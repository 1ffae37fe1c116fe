/*
 * Base view model for the wizard pages: it holds the owning page, supplies an empty heading and
 * description for subclasses to override, and stores the list selection with change notification.
 */
namespace ObmeLix.UI.Move
{
    /// <summary>
    /// ウィザードの各ページのビューモデル
    /// </summary>
    public class WizardBaseViewModel : ViewModelBase
    {
        private object selectedItem = null;

        public WizardBaseViewModel(WizardBasePage page)
        {
            this.Page = page;
        }

        public WizardBasePage Page { get; private set; }

        /// <summary>
        /// 見出し
        /// </summary>
        public virtual string PageTitle
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 説明
        /// </summary>
        public virtual string PageDesc
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// 一覧の選択項目
        /// </summary>
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                // The name is a string literal, so renaming the property means changing this text
                // too.
                RaisePropertyChanged("SelectedItem");
            }
        }
    }
}
