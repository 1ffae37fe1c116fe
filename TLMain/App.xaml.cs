/*
 * Starts the program: a first argument of /i or /u makes it relaunch itself elevated and run
 * ngen.exe to install or uninstall native images for a fixed list of executables, then exit.
 * Otherwise it sets a database timeout and asks AppCtrl whether this process is the server. If it
 * is, it shows the main window modally; if not, it activates the other TLMain processes. The
 * finally block always calls Shutdown, so the app lives only as long as that modal window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Runtime.InteropServices;
using System.Security.Principal;

using ObmeLix.Common;
using ObmeLix.UI.Main;

namespace TLMain {
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Created once in Application_Startup and kept in the app object for the rest of its run.
        /// </summary>
        private AppCtrl appctrl = null;

        private void Application_Startup(object sender, StartupEventArgs e) {
            try {
                // Only the first argument is read; with none it is empty, which takes the normal
                // startup path and is passed on to MainWindow.
                string command = e.Args.FirstOrDefault() ?? string.Empty;
                switch (command) {
                    case "/i":
                        // When not yet an administrator, this launches an elevated copy with the
                        // same argument and returns false, so only that copy runs ngen and this
                        // one just shuts down.
                        if(RestartAsAdministrator(command)) {
                            NgenInstall(true);
                        }
                        return ;
                    case "/u":
                        if(RestartAsAdministrator(command)) {
                            NgenInstall(false);
                        }
                        return ;
                }

                ObmeLix.Core.Database.SQLConnect.Timeout = 5;

                appctrl = new AppCtrl("Zallevel.ObmeLix.TLMain");
                // A non-server instance never shows a window of its own.
                if(appctrl.IsServer) {
                    MainWindow mw = new MainWindow(command);
                    mw.ShowDialog();
                } else {
                    try {
                        foreach(Process p in Process.GetProcessesByName("TLMain")) {
                            // Skips the current process so it only activates the other running
                            // instances.
                            if(!(p.Id == Process.GetCurrentProcess().Id)) {
                                Microsoft.VisualBasic.Interaction.AppActivate(p.Id);
                            }
                        }
                    } catch(Exception ex) {
                        Log.WriteLine(ex.ToString());
                    }
                }
            } catch(Exception ex) {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
            } finally {
                // Runs even after the early returns above, so every path ends the application.
                Shutdown();
            }
        }
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e) {
        }
        private void Application_Exit(object sender, ExitEventArgs e) {
        }
        /// <summary>
        /// Returns true only when the current user already holds the Administrator role. It returns
        /// false after the elevated copy exits, or on any exception, such as the user cancelling
        /// the elevation prompt.
        /// </summary>
        private bool RestartAsAdministrator(string arguments) {
            try {
                WindowsIdentity wi = WindowsIdentity.GetCurrent();
                WindowsPrincipal wp = new WindowsPrincipal(wi);
                if(!wp.IsInRole(WindowsBuiltInRole.Administrator)) {
                    using(Process p = new Process()) {
                        p.StartInfo.FileName = Assembly.GetExecutingAssembly().Location;
                        p.StartInfo.Arguments = arguments;
                        p.StartInfo.Verb = "RunAs";
                        p.Start();
                        // Waits so that this instance's Shutdown comes after the elevated run has
                        // finished.
                        p.WaitForExit();
                        p.Close();
                    }
                    return false;
                }
                return true;
            } catch(Exception e) {
                Log.WriteLine(e);
                return false;
            }
        }
        private void NgenInstall(bool install) {
            string filename = PathIO.CombinePath(RuntimeEnvironment.GetRuntimeDirectory(), "ngen.exe");
            // If ngen.exe is not in the runtime directory, nothing is done and no error is shown.
            if(!PathIO.ExistsFile(filename)) return ;

            foreach(string argument in CreateNgenArguments(install)) {
                // Each file has its own try, so one failure is logged and the rest still run.
                try {
                    using(Process p = new Process()) {
                        p.StartInfo.FileName = filename;
                        p.StartInfo.Arguments = argument;
                        p.StartInfo.Verb = "RunAs";
                        p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        p.Start();
                        p.WaitForExit();
                        p.Close();
                    }
                } catch(Exception e) {
                    Log.WriteLine(e);
                }
            }
        }
        /// <summary>
        /// Lazily yields one command per name. For example, install with TLMain.exe gives install
        /// "&lt;installdir&gt;\TLMain.exe", and the quotes keep paths with spaces as one argument.
        /// </summary>
        private IEnumerable<string> CreateNgenArguments(bool install) {
            string option = install ? "install" : "uninstall";
            string installdir = PathIO.GetParentPath(Assembly.GetExecutingAssembly().Location); 
            string [] names = {
                "TLHistory.exe", "TLIndexer.exe", "TLMain.exe",

                "TLMutex.exe", "LorvaTo.exe", "TLRegister.exe",

                "TLSearch.exe", "TLStandalone.exe", "TLStartup.exe",
            };
            foreach(string name in names) {
                yield return $"{option} \"{PathIO.CombinePath(installdir, name)}\"";
            }
        }
        /// <summary>
        /// Passes unhandled UI-thread exceptions to the shared Log handler.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            Log.Application_DispatcherUnhandledException(sender, e);
        }
    }
}
