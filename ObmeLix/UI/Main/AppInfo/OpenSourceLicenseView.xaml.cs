/*
 * Shows the open-source license view; each hyperlink starts a process for its absolute URI, and a
 * launch failure is shown as an error message on the hosting window instead of propagating.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using ObmeLix.Common;

namespace ObmeLix.UI.Main.AppInfo
{
    public partial class OpenSourceLicenseView : UserControl
    {
        public OpenSourceLicenseView()
        {
            this.InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
                // The event is marked handled only after the start succeeds, so a failure leaves
                // it unhandled.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Message.ShowError(Window.GetWindow(this), ex.Message);
            }
        }
    }

    public class OpenSourceLicenseViewModel : ViewModelBase
    {
    }
}
