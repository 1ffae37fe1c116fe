/*
 * Runs as a command-line helper with no main window: startup reads a switch, a caller window
 * handle and one or more paths, loads settings, and hands off to one of several modal dialogs for
 * download, checkout, checkin, cancel, history, delete or move/rename. Download, checkout and
 * checkin close matching open documents before files are transferred and reopen them afterwards
 * through a SolidWorksDirManager. Download, checkout, checkin and cancel also write the processed
 * file list to an XML results file. The dialog outcome is kept in dialogResult and becomes the
 * process exit code when Startup's finally block calls Shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.License;
using ObmeLix.Setting;
using ObmeLix.UI.History;
using ObmeLix.UI.Move;
using ObmeLix.UI.Mutex;





namespace LorvaTo
{
    public partial class App : Application
    {
        private DateTime sysdate = new DateTime(0);
        private DateTime usrdate = new DateTime(0);
 
        /// <summary>
        /// Outcome of the dialog. It starts false, is overwritten by whichever handler Startup
        /// dispatches to, and is read once in Application_Exit to choose the exit code.
        /// </summary>
        private bool dialogResult = false;

        public App()
        {
            
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // With no arguments nothing runs, but the finally block still calls Shutdown, so
                // the process exits with the false exit code.
                if (e.Args.Length == 0) return;

                CommandArgType type;
                IntPtr hwnd;
                string[] filedirs;

                // Fewer than three arguments, an unknown switch or an unparsable handle end the
                // run here. Settings are loaded only after the arguments pass.
                if (!this.GetCommandArgs(e.Args, out type, out hwnd, out filedirs)) return;
                if (!TLSetting.Load())
                {
                    // Settings failed to load, so an error is shown and the run ends with
                    // dialogResult still false.
                    Error.Show(null);
                    return;
                }

                // eNone cannot reach here because GetCommandArgs rejects it. /Show and /Edit reuse
                // Download and Checkout with open and auto forced on, /AutoDownload forces only
                // auto, and /RenameFile reuses MoveFile with move set to false.
                switch (type)
                {
                    default:
                        break;

                    case CommandArgType.eShow:
                        dialogResult = Download(hwnd, filedirs, true, true);
                        break;

                    case CommandArgType.eEdit:
                        dialogResult = Checkout(hwnd, filedirs, true, true);
                        break;

                    case CommandArgType.eDownload:
                        dialogResult = Download(hwnd, filedirs);
                        break;

                    case CommandArgType.eAutoDownload:
                        dialogResult = Download(hwnd, filedirs, false, true);
                        break;

                    case CommandArgType.eCheckout:
                        dialogResult = Checkout(hwnd, filedirs);
                        break;

                    case CommandArgType.eCheckin:
                        dialogResult = Checkin(hwnd, filedirs);
                        break;

                    case CommandArgType.eClearCheckout:
                        dialogResult = CheckoutCancel(hwnd, filedirs);
                        break;

                    case CommandArgType.eHistory:
                        dialogResult = History(hwnd, filedirs);
                        break;

                    case CommandArgType.eDelete:
                        dialogResult = Delete(hwnd, filedirs);
                        break;

                    case CommandArgType.eMoveFile:
                        dialogResult = MoveFile(hwnd, filedirs);
                        break;

                    case CommandArgType.eRenameFile:
                        dialogResult = MoveFile(hwnd, filedirs, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Anything escaping a handler is logged and shown, and Shutdown still runs in
                // finally.
                Log.WriteLine(ex);
                Message.ShowError(ex.Message);
            }
            finally
            { Shutdown(); }
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {

        }

        /// <summary>
        /// Fires after Startup's finally block calls Shutdown, so dialogResult already holds the
        /// handler's result.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // app close with return value
            e.ApplicationExitCode = this.dialogResult ? Const.EXTERN_TRUE : Const.EXTERN_FALSE;
        }


        /// <summary>
        /// Runs the download dialog while keeping open documents in step: matching documents are
        /// closed just before their files are transferred and are reopened afterwards. The open
        /// flag queues every item for reopening. The auto flag lets the dialog run on its own, and
        /// together with open it allows the dialog to be skipped. Returns dialogResult, which is
        /// left unchanged when the dialog is skipped.
        /// </summary>
        private bool Download(IntPtr hwnd, string[] filepaths, bool open = false, bool auto = false)
        {
            try
            {
                SolidWorksDirManager swmanager = new SolidWorksDirManager();
                // items is a deferred query, so every Any call below builds fresh MutexItem
                // objects from the paths.
                IEnumerable<MutexItem> items = filepaths.Select(path => new MutexItem(path));

                // check opend
                if (!open)
                {
                    // Without an explicit open request, open becomes true if any item's ServerPath
                    // equals the path of a currently open document. One match is enough.
                    foreach (string opendpath in swmanager.OpendDocumentPaths)
                    {
                        if (items.Any(item => PathIO.Equal(item.ServerPath, opendpath)))
                        {
                            open = true;
                            break;
                        }
                    }
                }

                // When open is true, every item's local path is queued up front. Otherwise the
                // list starts empty and only documents actually closed during transfer are added.
                IEnumerable<string> paths = open ? items.Select(item => item.LocalPath) : new string[] { };
                List<string> reopens = new List<string>(paths);

                // show window
                if (!(open || auto) ||
                    items.Any(item => !item.Exists(false) || (item.Exists(true) && !item.IsCheckoutMySelf)))
                {
                    // The dialog is skipped only when open or auto is set and every item passes
                    // Exists(false) and is not Exists(true) without IsCheckoutMySelf. Example:
                    // /Download sets neither flag, so the window always appears; /Show sets both,
                    // so it appears only if some item fails that check.
                    var wnd = new ObmeLix.UI.Mutex.DownloadWindow(hwnd, filepaths)
                    {
                        PreFileTransferEvent = (item) => {
                            List<string> closes = new List<string>();
                            // Each item is closed just before its transfer. The close mode is
                            // eShow when open is true and eNone otherwise.
                            swmanager.CloseDocument(new MutexItem[] { item }, ref closes, open ? CommandArgType.eShow : CommandArgType.eNone);

                            // When open is true the items are already queued, so closed paths are
                            // added to reopens only in the other case.
                            if (!open)
                            { reopens.AddRange(closes); }
                        },
                        AfterOpen = false,
                        AutoExec = auto
                    };

                    TLLicense.Startup(wnd, new ProductType[] { ProductType.eNone });
                    this.dialogResult = (bool)wnd.ShowDialog();

                    // The processed file list is written to the MUTEX_RESULTS XML file whatever
                    // the dialog outcome.
                    PathIO.SaveXmlFile(Const.MUTEX_RESULTS, typeof(string[]), wnd.ProcessFiles.ToArray(), out string o);
                    // A cancelled dialog that processed nothing drops all pending reopens,
                    // including those queued because open was true.
                    if (!this.dialogResult && wnd.ProcessFiles.Count() == 0)
                    {
                        reopens.Clear();
                    }
                }

                // Re-open Drawings
                reopens = new List<string>(reopens.Select(path => new MutexItem(path, false).LocalPath));
                // Each queued path is mapped through MutexItem(path, false).LocalPath and
                // duplicates are removed, because a file can be queued both up front and from a
                // close callback.
                swmanager.OpenDocument(hwnd, reopens.Distinct().ToArray(), CommandArgType.eDownload);

                return this.dialogResult;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return false;
            }
            finally
            {
                // The caller window is reactivated on every exit path, including errors.
                Utility.ActiveWindow(hwnd);
            }
        }

        /// <summary>
        /// Follows the same steps as Download with the checkout dialog, with two differences. auto
        /// only sets AutoExec and never lets the dialog be skipped, and documents are closed with
        /// eEdit when open is true. With open false the dialog always appears; with open true it
        /// appears only when some item fails the Exists/IsCheckoutMySelf check.
        /// </summary>
        private bool Checkout(IntPtr hwnd, string[] filepaths, bool open = false, bool auto = false)
        {
            try
            {
                SolidWorksDirManager swmanager = new SolidWorksDirManager();
                IEnumerable<MutexItem> items = filepaths.Select(path => new MutexItem(path));

                // check opend
                if (!open)
                {
                    foreach (string opendpath in swmanager.OpendDocumentPaths)
                    {
                        if (items.Any(item => PathIO.Equal(item.ServerPath, opendpath)))
                        {
                            open = true;
                            break;
                        }
                    }
                }

                IEnumerable<string> paths = open ? items.Select(item => item.LocalPath) : new string[] { };
                List<string> reopens = new List<string>(paths);

                // show window
                if (!open || items.Any(item => !item.Exists(false) || (item.Exists(true) && !item.IsCheckoutMySelf)))
                {
                    var wnd = new CheckoutWindow(hwnd, filepaths)
                    {
                        PreFileTransferEvent = (item) => {
                            List<string> closes = new List<string>();
                            swmanager.CloseDocument(new MutexItem[] { item }, ref closes, open ? CommandArgType.eEdit : CommandArgType.eNone);

                            if (!open)
                            { reopens.AddRange(closes); }
                        },
                        AfterOpen = false,
                        AutoExec = auto
                    };

                    TLLicense.Startup(wnd, new ProductType[] { ProductType.eNone });
                    this.dialogResult = (bool)wnd.ShowDialog();

                    PathIO.SaveXmlFile(Const.MUTEX_RESULTS, typeof(string[]), wnd.ProcessFiles.ToArray(), out string o);
                    // Same rule as in Download: a cancel with no processed files reopens nothing.
                    if (!this.dialogResult && wnd.ProcessFiles.Count() == 0)
                    {
                        reopens.Clear();
                    }
                }

                // Re-open Drawings
                reopens = new List<string>(reopens.Select(path => new MutexItem(path, false).LocalPath));
                // Reopens with eCheckout as the mode, where Download passes eDownload.
                swmanager.OpenDocument(hwnd, reopens.Distinct().ToArray(), CommandArgType.eCheckout);

                return this.dialogResult;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return false;
            }
            finally
            { Utility.ActiveWindow(hwnd); }
        }

        /// <summary>
        /// Shows the checkin dialog and collects in closes the files it closes through
        /// FileCloseEvent. Afterwards, only those that were already open before the dialog are
        /// reopened.
        /// </summary>
        private bool Checkin(IntPtr hwnd, string[] paths)
        {
            try
            {
                SolidWorksDirManager swmanager = new SolidWorksDirManager();
                List<string> closes = new List<string>();
                // The snapshot is taken before the dialog because the close callback changes which
                // documents are open.
                string[] opends = swmanager.OpendDocumentPaths.ToArray();

                // Every close during checkin uses eCheckout mode and appends to the shared closes
                // list.
                var wnd = new CheckinWindow(hwnd, paths) { FileCloseEvent = (item) => { swmanager.CloseDocument(new MutexItem[] { item }, ref closes, CommandArgType.eCheckout); } };
                TLLicense.Startup(wnd, new ProductType[] { ProductType.eNone });
                this.dialogResult = (bool)wnd.ShowDialog();

                PathIO.SaveXmlFile(Const.MUTEX_RESULTS, typeof(string[]), wnd.ProcessFiles.ToArray(), out string o);
                if (!this.dialogResult && wnd.ProcessFiles.Count() == 0)
                {
                    closes.Clear();
                }
                // Example: opends holds A and B, and the dialog closes A and C. Only A matches
                // through EqualPath, so only A is reopened by its local path.
                var closeitems = closes.Select(path => new MutexItem(path, false));
                var reopens = closeitems.Where(item => opends.Any(path => item.EqualPath(path))).Select(item => item.LocalPath).ToArray();

                // Re-open Drawings
                swmanager.OpenDocument(hwnd, reopens, CommandArgType.eCheckin);

                return this.dialogResult;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return false;
            }
            finally
            { Utility.ActiveWindow(hwnd); }
        }

        /// <summary>
        /// Shows the cancel dialog and records the processed files in MUTEX_RESULTS. No documents
        /// are closed or reopened here.
        /// </summary>
        private bool CheckoutCancel(IntPtr hwnd, string[] paths)
        {
            try
            {
                var wnd = new CancelWindow(hwnd, paths);
                TLLicense.Startup(wnd, new ProductType[] { ProductType.eNone });
                this.dialogResult = (bool)wnd.ShowDialog();

                PathIO.SaveXmlFile(Const.MUTEX_RESULTS, typeof(string[]), wnd.ProcessFiles.ToArray(), out string o);
                return this.dialogResult;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return false;
            }
            finally
            { Utility.ActiveWindow(hwnd); }
        }

        /// <summary>
        /// Only the first path is used. An empty list, or a path that is not an existing file,
        /// returns false without a dialog. The dialog result is returned directly rather than
        /// stored, and Startup assigns that return value to dialogResult.
        /// </summary>
        public bool History(IntPtr hwnd, string[] paths)
        {
            try
            {
                if (paths.Length == 0) return false;
                string path = paths[0];

                if (!PathIO.ExistsFile(path))
                {
                    return false;
                }

                var wnd = new MutexHistoryWindow(hwnd, path);
                TLLicense.Startup(wnd, new ProductType[] { ProductType.eNone });

                return (bool)wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return false;
            }
            finally
            { Utility.ActiveWindow(hwnd); }
        }

        /// <summary>
        /// Returns the delete dialog's result directly. No results file is written and open
        /// documents are left alone.
        /// </summary>
        private bool Delete(IntPtr hwnd, string[] paths)
        {
            try
            {
                var wnd = new ObmeLix.UI.Mutex.DeleteWindow(hwnd, paths);
                TLLicense.Startup(wnd, new ProductType[] { ProductType.eNone });
                return (bool)wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return false;
            }
            finally
            { Utility.ActiveWindow(hwnd); }
        }

        /// <summary>
        /// One wizard serves both switches: move is true for /MoveFile and false for /RenameFile.
        /// </summary>
        private bool MoveFile(IntPtr hwnd, string[] filepaths, bool move = true)
        {
            try
            {
                var wnd = new WizardWindow(hwnd, filepaths, move);
                TLLicense.Startup(wnd, new ProductType[] { ProductType.eNone });
                return (bool)wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return false;
            }
            finally
            { Utility.ActiveWindow(hwnd); }
        }

        /// <summary>
        /// Expects args[0] to be a switch, args[1] a window handle as an integer, and each
        /// remaining argument a path. Example: "/Checkin 1234 pathA pathB" gives eCheckin, handle
        /// 1234 and two paths. The out values are reset first, so a false return leaves eNone,
        /// IntPtr.Zero and null.
        /// </summary>
        private bool GetCommandArgs(string[] args, out CommandArgType type, out IntPtr hwnd, out string[] filedirs)
        {
            type = CommandArgType.eNone;
            hwnd = IntPtr.Zero;
            filedirs = null;

            // At least three arguments are required, so a switch and handle with no path are
            // rejected.
            if (args.Length <= 2) return false;

            // Matching is exact and case-sensitive. An unrecognised switch leaves type at eNone
            // and is rejected below.
            switch (args[0])
            {
                case "/Checkout":
                    type = CommandArgType.eCheckout;
                    break;

                case "/Checkin":
                    type = CommandArgType.eCheckin;
                    break;

                case "/Cancel":
                    type = CommandArgType.eClearCheckout;
                    break;

                case "/Download":
                    type = CommandArgType.eDownload;
                    break;

                case "/AutoDownload":
                    type = CommandArgType.eAutoDownload;
                    break;

                case "/History":
                    type = CommandArgType.eHistory;
                    break;

                case "/Delete":
                    type = CommandArgType.eDelete;
                    break;

                case "/MoveFile":
                    type = CommandArgType.eMoveFile;
                    break;

                case "/RenameFile":
                    type = CommandArgType.eRenameFile;
                    break;

                case "/Show":
                    type = CommandArgType.eShow;
                    break;

                case "/Edit":
                    type = CommandArgType.eEdit;
                    break;
            }

            if (type == CommandArgType.eNone) return false;

            
            try
            {
                // A handle of zero is accepted but leaves hwnd at IntPtr.Zero. A non-numeric or
                // out-of-range value throws, is logged and rejects the arguments.
                IntPtr handle = new IntPtr(Convert.ToInt64(args[1]));
                if (handle != IntPtr.Zero)
                {
                    hwnd = handle;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return false;
            }
            

            List<string> paths = new List<string>();
            for (int i = 2; i < args.Length; i++)
            {
                paths.Add(args[i]);
            }
            filedirs = paths.ToArray();



            return true;
        }

        /// <summary>
        /// Passes unhandled dispatcher exceptions on to Log's handler.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Application_DispatcherUnhandledException(sender, e);
        }

        /// <summary>
        /// eNone serves both as the "no switch matched" value and as the neutral close mode passed
        /// to CloseDocument. eShow and eEdit select the forced-open variants of download and
        /// checkout.
        /// </summary>
        public enum CommandArgType
        {
            eNone,
            eCheckout,
            eDownload,
            eAutoDownload,
            eCheckin,
            eClearCheckout,
            eHistory,
            eDelete,
            eMoveFile,
            eRenameFile,

            eShow,
            eEdit
        }
    }
}
