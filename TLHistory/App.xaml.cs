/*
 * Reads the command-line arguments at startup, opens one history view through TLLibHistory, and
 * then ends the application. Any exception from that work is shown in a message box.
 */
#nullable enable
using System;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Interface;

namespace TLHistory
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                var tl = new TLLibHistory();

                // With fewer than two arguments the switch is ignored. For example, "/file" given
                // alone still shows all history.
                if (e.Args.Length < 2)
                {
                    tl.ShowAllHistory(IntPtr.Zero);
                    return;
                }

                // Only the first argument is matched. An unrecognised switch followed by a value
                // does nothing before shutdown.
                switch (e.Args[0])
                {
                    case "/file":
                        tl.ShowHistory(IntPtr.Zero, e.Args[1]);
                        break;
                    case "/dir":
                        tl.ShowDirectory(IntPtr.Zero, e.Args[1]);
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                // This runs after the early return and after a caught exception too, so the
                // application always ends once the chosen call returns.
                Shutdown();
            }
        }

        private void Application_SessionEnding(object sender, System.Windows.SessionEndingCancelEventArgs e)
        {
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Unhandled dispatcher exceptions are passed unchanged to the shared logger.
            ObmeLix.Common.Log.Application_DispatcherUnhandledException(sender, e);
        }
    }
}
