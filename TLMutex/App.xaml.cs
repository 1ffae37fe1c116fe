/*
 * Runs one command taken from the command line and then ends the application. Settings are loaded
 * first, and nothing else runs if that fails. The first argument selects a TLLibMutex operation.
 * The second argument is parsed as a 64-bit integer into a handle, or IntPtr.Zero if absent, and
 * later arguments go along as an array. Any exception is shown and logged, and shutdown follows on
 * every path.
 */
using System;
using System.Linq;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Interface;

namespace TLMutex
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                ObmeLix.Interface.TLLibMutex mutex = new ObmeLix.Interface.TLLibMutex();

                // If loading fails, Error.Show gets all nulls and the method returns, but the
                // finally block still shuts the application down.
                if (!ObmeLix.Setting.TLSetting.Load())
                {
                    ObmeLix.Common.Error.Show(null, null, null);
                    return;
                }

                // With no arguments, Show gets a zero handle and an empty string.
                if (e.Args.Length < 1)
                {
                    mutex.Show(IntPtr.Zero, string.Empty);
                }
                else
                {
                    switch (e.Args[0])
                    {
                        case "/Show":
                            // For example, "/Show 1234 a b" gives handle 1234 and the array
                            // {"a","b"}. A non-numeric second argument makes Convert.ToInt64
                            // throw, and the catch below reports it.
                            mutex.Show((e.Args.Length > 1) ? new IntPtr(Convert.ToInt64(e.Args[1])) : IntPtr.Zero, e.Args.Skip(2).ToArray());
                            break;
                        case "/Edit":
                            mutex.Edit((e.Args.Length > 1) ? new IntPtr(Convert.ToInt64(e.Args[1])) : IntPtr.Zero, e.Args.Skip(2).ToArray());
                            break;
                        case "/Download":
                            mutex.Download((e.Args.Length > 1) ? new IntPtr(Convert.ToInt64(e.Args[1])) : IntPtr.Zero, e.Args.Skip(2).ToArray());
                            break;
                        case "/Checkout":
                            mutex.Checkout((e.Args.Length > 1) ? new IntPtr(Convert.ToInt64(e.Args[1])) : IntPtr.Zero, e.Args.Skip(2).ToArray());
                            break;
                        case "/Checkin":
                            mutex.Checkin((e.Args.Length > 1) ? new IntPtr(Convert.ToInt64(e.Args[1])) : IntPtr.Zero, e.Args.Skip(2).ToArray());
                            break;
                        case "/Cancel":
                            mutex.Cancel((e.Args.Length > 1) ? new IntPtr(Convert.ToInt64(e.Args[1])) : IntPtr.Zero, e.Args.Skip(2).ToArray());
                            break;
                        case "/History":
                            // Unlike the other commands, History gets only the third argument as
                            // one string, or an empty string if it is absent, and later arguments
                            // are ignored.
                            mutex.History((e.Args.Length > 1) ? new IntPtr(Convert.ToInt64(e.Args[1])) : IntPtr.Zero, (e.Args.Length > 2) ? e.Args[2] : string.Empty);
                            break;
                        default:
                            // An unrecognised first argument is passed to Show as the string
                            // itself, with a zero handle.
                            mutex.Show(IntPtr.Zero, e.Args[0]);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // The user sees only the message, while ToString writes the type and stack trace
                // to the log.
                MessageBox.Show(ex.Message);
                ObmeLix.Common.Log.WriteLine(ex.ToString());
            }
            finally
            {
                // This runs after success, the early return and any caught exception, so the
                // application ends after the single command.
                App.Current.Shutdown();
            }
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {

        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Unhandled exceptions on the UI dispatcher are passed unchanged to the Log handler.
            Log.Application_DispatcherUnhandledException(sender, e);
        }
    }
}
