/*
 * Exposes one Visibility value per main-menu tool for binding, mapping each enable flag in
 * TLSetting.System to Visible or Collapsed.
 */
using ObmeLix.Setting;

namespace ObmeLix.UI.Main
{
    public class MainPageModel : ViewModelBase
    {
        /// <summary>
        /// Collapsed rather than Hidden, so a disabled button also gives up its layout space.
        /// </summary>
        public System.Windows.Visibility HistoryVisibility
        {
            get { return TLSetting.System.HistoryEnable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }
        public System.Windows.Visibility MutexVisibility
        {
            get { return TLSetting.System.MutexEnable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }
        public System.Windows.Visibility SearchVisibility
        {
            get { return TLSetting.System.SearchEnable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }
        public System.Windows.Visibility IndexVisibility
        {
            get { return TLSetting.System.OwnSearchEnable ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }
    }
}
