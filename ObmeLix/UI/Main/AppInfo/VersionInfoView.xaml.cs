/*
 * Code-behind for the version info view; it only loads its XAML, and its Loaded handler is empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObmeLix.UI.Main.AppInfo
{
    public partial class VersionInfoView : UserControl
    {
        public VersionInfoView()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
