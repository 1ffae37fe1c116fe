/*
 * Loads as a SolidWorks add-in that puts file-management commands into a command group, document
 * tabs and a task pane, and hands each command to an external helper program. ConnectToSW builds
 * the command group, then the per-document event handlers kept in openDocs, then the task pane;
 * DisconnectFromSW takes them down again. Each command method quotes its paths into a command
 * line, starts the helper with the main window handle, waits for it to exit, then reads a result
 * file of affected paths to refresh matching open documents and the panel. The Enable* callbacks
 * decide for the active document whether a toolbar item is available, using the cached enableMutex
 * flag and that document's handler. Static members hold shared COM objects that are re-created
 * when a probe call on them throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.Win32;

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;

using SolidWorksTools;
using SolidWorksTools.File;

using ObmeLix.Common;
using ObmeLix.Setting;

using Message = ObmeLix.Common.Message;

namespace TLSWAddin
{
    /// <summary>
    /// Summary description for SwAddin.
    /// アドインのメインクラスです。
    /// </summary>
    [Guid("925f63a4-8ae7-4678-a4e0-fa53c54ec8c9")]
    [ComVisible(true)]
    [SwAddin(
        Description = "This addin is file management addin of SearchManager Pro2",
        Title = "SearchManager Pro2 Addin",
        LoadAtStartup = true)]
    public partial class SwAddin : ISwAddin
    {
        #region 変数
        /// <summary>
        /// Application object handed in by ConnectToSW and set to null in DisconnectFromSW; most
        /// methods below return early while it is null.
        /// </summary>
        private ISldWorks iSwApp;
        /// <summary>
        /// Command manager for this add-in's cookie, used to create and later remove the command
        /// group and its tabs.
        /// </summary>
        private ICommandManager iCmdMgr;
        /// <summary>
        /// Task pane view created in AddTaskPane and deleted and released in RemoveTaskPane.
        /// </summary>
        private TaskpaneView taskPaneView;

        /// <summary>
        /// Panel control inside the task pane; it stays null when the pane or the control could not
        /// be created, which is why every use goes through ?.
        /// </summary>
        private TLTaskPanel taskPaneHost;
        private int addinID;
        /// <summary>
        /// Last settings loaded successfully by IsEnableMutex; a failed load keeps the previous
        /// value.
        /// </summary>
        private SystemSettingData system;
        /// <summary>
        /// Created once when the class is first used and shared by all instances; GetTLServer and
        /// GetTLSWSearch probe these and re-create them when the probe throws.
        /// </summary>
        private static TLServerLib.ITLServer tlServer = Microsoft.VisualBasic.Interaction.CreateObject("ZallevelObmeLix.TLServer") as TLServerLib.ITLServer;
        private static TLSWSearchLib.ITLSWSearch tlSWSearch = Microsoft.VisualBasic.Interaction.CreateObject("ZallevelObmeLix.TLSWSearch") as TLSWSearchLib.ITLSWSearch;
        /// <summary>
        /// Shared instance exposed to the rest of the assembly through FidManager.
        /// </summary>
        private static FileItemDataManager fidManager = new FileItemDataManager();

        /// <summary>
        /// Maps each tracked ModelDoc2 to its DocumentEventHandler; filled by
        /// AttachModelDocEventHandler, emptied entry by entry by DetachModelEventHandler, and read
        /// by GetDocHandler and RefreshDocumnetStatus.
        /// </summary>
        private Hashtable openDocs;
        /// <summary>
        /// Same application object as iSwApp, held as the SldWorks class type; assigned in
        /// ConnectToSW.
        /// </summary>
        private SldWorks SwEventPtr = null;
        private UserPMPage ppage;
        /// <summary>
        /// Value returned by every notification handler in this class.
        /// </summary>
        private const int EXIT_TRUE = 0;
        #endregion

        #region プロパティ
        public ISldWorks SwApp
        {
            get { return iSwApp; }
        }

        public ICommandManager CmdMgr
        {
            get { return iCmdMgr; }
        }

        public Hashtable OpenDocs
        {
            get { return openDocs; }
        }

        /// <summary>
        /// Re-reads the system settings XML on every get, so a changed MutexEnable is seen at the
        /// next read; when loading fails the previously loaded settings answer instead.
        /// </summary>
        public bool IsEnableMutex
        {
            get
            {
                string message;
                object setting = system;
                // The loader fills setting by reference; only on success is it copied back into
                // system.
                if (PathIO.LoadXmlFile(Const.SystemSetting, typeof(SystemSettingData), ref setting, out message))
                {
                    system = (SystemSettingData)setting;
                }

                return system.MutexEnable;
            }
        }
        #endregion

        #region グローバルパラメータ

        internal static FileItemDataManager FidManager  => fidManager;

        #endregion

        #region COM登録
        /// <summary>
        /// Register the function.
        /// アドインを登録します。
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type t)
        {
            #region Get Custom Attribute: SwAddinAttribute
            // Description and Title come from the SwAddin attribute on this class, not from the
            // type passed in; only the GUID is taken from t.
            SwAddinAttribute SWattr = null;
            Type type = typeof(SwAddin);

            foreach (System.Attribute attr in type.GetCustomAttributes(false))
            {
                if (attr is SwAddinAttribute)
                {
                    SWattr = attr as SwAddinAttribute;
                    break;
                }
            }

            #endregion

            // The key name is the GUID in braces, for example
            // {925f63a4-8ae7-4678-a4e0-fa53c54ec8c9}.
            string guid = "{" + t.GUID.ToString() + "}";

            // Writes a default value of 1 plus Description and Title; the same three values go to
            // a second key below, and UnregisterFunction removes both.
            using (RegistryKey hklm = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SolidWorks\Addins\" + guid))
            {
                hklm.SetValue(null, 1);
                hklm.SetValue("Description", SWattr.Description);
                hklm.SetValue("Title", SWattr.Title);
            }

            using (RegistryKey vendorKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\CADSUPERWorks\Addins\" + guid))
            {
                vendorKey.SetValue(null, 1);
                vendorKey.SetValue("Description", SWattr.Description);
                vendorKey.SetValue("Title", SWattr.Title);
            }
        }

        /// <summary>
        /// Unregister the function.
        /// アドインを登録解除します。
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterFunction(Type t)
        {
            // Both keys written by RegisterFunction are deleted; DeleteSubKey with one argument
            // throws when the key does not exist, so the second delete is not reached if the first
            // key is missing.
            string guid = "{" + t.GUID.ToString() + "}";
            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\SolidWorks\Addins\" + guid);
            Registry.LocalMachine.DeleteSubKey(@"SOFTWARE\CADSUPERWorks\Addins\" + guid);
        }
        #endregion

        #region SolidWorks 登録

        /// <summary>
        /// Remembered answer to the overwrite question asked in FileOpenPreNotify; null means the
        /// user is asked again. OnDocChange resets it.
        /// </summary>
        private OverwriteType? overwrite = null;
        /// <summary>
        /// Cached result of IsEnableMutex; the Enable* callbacks read this instead of reloading the
        /// XML, and set it to false when a document reports the function off.
        /// </summary>
        private bool enableMutex = false;


        /// <summary>
        /// Constructor
        /// </summary>
        public SwAddin()
        {
        }

        /// <summary>
        /// Called when SolidWorks loaded the Addin.
        /// SWがアドイン読込時に呼び出されます。
        /// </summary>
        public bool ConnectToSW(object ThisSW, int cookie)
        {
            iSwApp = (ISldWorks)ThisSW;
            addinID = cookie;
            // The setting is read once at load so the Enable* callbacks start from the current
            // value.
            enableMutex = IsEnableMutex;

            //Setup callbacks アドイン側の処理パスを登録(SWから独立)
            iSwApp.SetAddinCallbackInfo(0, this, addinID);

            //Setup Command Manager 
            iCmdMgr = iSwApp.GetCommandManager(cookie);
            // The command items name their callbacks as strings such as "DownloadCommand"; these
            // are looked up on the object registered with SetAddinCallbackInfo just above.
            AddCommandMgr();

            // Setup the Document Manager. 
            SwEventPtr = (SldWorks)iSwApp;
            // openDocs has to exist before AttachEventHandlers, which adds every open document to
            // it.
            openDocs = new Hashtable();
            AttachEventHandlers();

            // Setup the Task Pane
            AddTaskPane();

            return true;
        }

        /// <summary>
        /// Called when SolidWorks unloaded the Addin.
        /// SWの終了前に呼び出されます。
        /// </summary>
        public bool DisconnectFromSW()
        {
            // Teardown errors are logged, and in every case the application reference is dropped
            // and a collection is forced.
            try
            {
                // Close the Task Pane
                RemoveTaskPane();

                // Removes the group by the same ID AddCommandMgr created it with, then detaches
                // application and document events.
                RemoveCommandMgr();
                DetachEventHandlers();

                // The shared COM objects are released here but the static fields still hold their
                // wrappers.
                if (tlServer != null)
                {
                    Marshal.ReleaseComObject(tlServer);
                }
                if (tlSWSearch != null)
                {
                    Marshal.ReleaseComObject(tlSWSearch);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
            }
            finally
            {
                // With iSwApp null, the SwApp checks make the command methods return false from
                // now on.
                iSwApp = null;
                //The addin _must_ call GC.Collect() here in order to retrieve all managed code pointers 
                GC.Collect();
            }

            return true;
        }

        /// <summary>
        /// Adds the Task Pane to SolidWorks.
        /// タスクペインを追加します。
        /// </summary>
        public void AddTaskPane()
        {
            if (iSwApp == null)
                return;

            BitmapHandler iBmp = new BitmapHandler();
            Assembly thisAssembly = Assembly.GetAssembly(this.GetType());
            // The embedded PNG is written to a file because CreateTaskpaneView2 takes an image
            // path.
            string path = iBmp.CreateFileFromResourceBitmap("TLSWAddin.ObmeLix.png", thisAssembly);

            taskPaneView = iSwApp.CreateTaskpaneView2(path, "SearchManager Pro2");
            if (taskPaneView == null)
                return;

            // The panel is hosted by its ProgID; the as-cast yields null if the created control is
            // not a TLTaskPanel, and the method stops without a panel.
            taskPaneHost = taskPaneView.AddControl("ZallevelObmeLix.SWTaskPane", "") as TLTaskPanel;
            if (taskPaneHost == null)
                return;

            // Gives the panel a reference to this add-in.
            taskPaneHost.SwAddin = this;
        }

        /// <summary>
        /// Removes the Task Pane from SolidWorks
        /// タスクペインを閉じます。
        /// </summary>
        public void RemoveTaskPane()
        {
            try
            {
                // The panel saves its settings and CancelAsync(true) is called before the view is
                // deleted; any exception in this block is swallowed so shutdown carries on.
                taskPaneHost?.SaveSetting();
                taskPaneHost?.CancelAsync(true);
                taskPaneHost = null;

                if (taskPaneView != null)
                {
                    taskPaneView.DeleteView();
                    // The COM wrapper is released after DeleteView and the field cleared, so
                    // AddTaskPane can create a fresh view later.
                    Marshal.ReleaseComObject(taskPaneView);
                }
                taskPaneView = null;
            }
            catch { }
        }


        /// <summary>
        /// Add Command Manager to SW
        /// CommandManagerを追加します。
        /// </summary>
        public void AddCommandMgr()
        {
            try
            {
                using (var iBmp = new BitmapHandler())
                {
                    // Used as group name, tooltip, hint and tab title; GetCommandTab finds an
                    // existing tab by this text.
                    string Title = "SearchManager Pro2";
                    int[] docTypes = {
                        (int)swDocumentTypes_e.swDocASSEMBLY,
                        (int)swDocumentTypes_e.swDocDRAWING,
                        (int)swDocumentTypes_e.swDocPART
                    };
                    Assembly thisAssembly = Assembly.GetAssembly(this.GetType());

                    // Group ID; RemoveCommandMgr uses the same literal, and each item's user ID is
                    // this plus its position, giving 564236 to 564240.
                    int cmdGroupID = 564236;

                    ICommandGroup cmdGroup = iCmdMgr.CreateCommandGroup(cmdGroupID, Title, Title, Title, 5);
                    cmdGroup.LargeIconList = iBmp.CreateFileFromResourceBitmap("TLSWAddin.ToolbarLarge.bmp", thisAssembly);
                    cmdGroup.SmallIconList = iBmp.CreateFileFromResourceBitmap("TLSWAddin.ToolbarSmall.bmp", thisAssembly);
                    cmdGroup.LargeMainIcon = iBmp.CreateFileFromResourceBitmap("TLSWAddin.MainIconLarge.bmp", thisAssembly);
                    cmdGroup.SmallMainIcon = iBmp.CreateFileFromResourceBitmap("TLSWAddin.MainIconSmall.bmp", thisAssembly);
                    // The group is shown for parts, assemblies and drawings alike.
                    cmdGroup.ShowInDocumentType = (int)(swDocTemplateTypes_e.swDocTemplateTypePART |
                        swDocTemplateTypes_e.swDocTemplateTypeASSEMBLY |
                        swDocTemplateTypes_e.swDocTemplateTypeDRAWING);

                    // i is both the image index in the toolbar strip and the user-ID offset. C#
                    // evaluates arguments left to right, so the image index reads i before i++
                    // bumps it: the first item gets index 0 and ID 564236, the fifth index 4 and
                    // ID 564240.
                    int i = 0;
                    // The callback and enable-callback names are strings matched to public methods
                    // of this class; renaming one of those methods without changing its string
                    // leaves that item without a handler.
                    int[] cmdIndex = {
                        cmdGroup.AddCommandItem("最新の取得", 
                            -1, "カレントドキュメントの最新を取得します。", "最新の取得", i, "DownloadCommand", "EnableDownload", cmdGroupID + (i++)),
                        cmdGroup.AddCommandItem("チェックアウト",
                            -1, "カレントドキュメントをチェックアウトします。", "チェックアウト", i, "CheckoutCommand", "EnableCheckout", cmdGroupID + (i++)),
                        cmdGroup.AddCommandItem("チェックイン",
                            -1, "カレントドキュメントをチェックインします。", "チェックイン", i, "CheckinCommand", "EnableCheckin", cmdGroupID + (i++)),
                        cmdGroup.AddCommandItem("チェックアウトの取り消し",
                            -1, "カレントドキュメントのチェックアウトを取り消します", "チェックアウトの取り消し", i, "CancelCommand", "EnableCancel", cmdGroupID + (i++)),
                        cmdGroup.AddCommandItem("履歴", 
                            -1, "カレントドキュメントの履歴を表示します", "履歴", i, "HistoryCommand", "EnableHistory", cmdGroupID + (i++))
                    };

                    cmdGroup.HasToolbar = true;
                    cmdGroup.HasMenu = true;
                    // get_CommandID is called only after Activate, when the group's command IDs
                    // are available.
                    cmdGroup.Activate();

                    // The command IDs to place on each tab, each shown as a toolbar item.
                    int[] idlist = cmdIndex.Select(cmdid => cmdGroup.get_CommandID(cmdid)).ToArray();
                    int[] taskList = cmdIndex.Select(cmdid => (int)swCommandItemType_e.swToolbarItem).ToArray();

                    // For each document type, an existing tab is kept when its first box already
                    // holds every command ID; otherwise its boxes are rebuilt, and a missing tab
                    // is created.
                    foreach (int type in docTypes)
                    {
                        var tab = iCmdMgr.GetCommandTab(type, Title);

                        if (tab != null)
                        {
                            // The boxes are converted to CommandTabBox; if the tab reports none,
                            // boxes is null and new boxes are added to the existing tab.
                            CommandTabBox[] boxes = (tab.CommandTabBoxes() as IEnumerable<object>)?
                                .Select(o => o as CommandTabBox).ToArray();
                            if (boxes != null)
                            {
                                object ids = null;
                                object types = null;
                                boxes.First()?.GetCommands(out ids, out types);
                                var existIDs = ids as IEnumerable<int>;
                                // If the IDs cannot be read as integers the tab is left as it is;
                                // if any command ID is absent from the first box, every box is
                                // removed and rebuilt below.
                                if (existIDs != null && idlist.Any(id => !existIDs.Contains(id)))
                                {
                                    // 不具合があるようであれば作り直す(起動時に不具合が出る:src-00002217)
                                    for (int index = boxes.Length - 1; index >= 0; index--)
                                    {
                                        // Removes boxes from the last to the first, so the tab
                                        // ends with none before new ones are added.
                                        tab.RemoveCommandTabBox(boxes[index]);
                                    }
                                }
                                else
                                {
                                    // Tab already complete: skipping here keeps its boxes from
                                    // being added a second time.
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            tab = iCmdMgr.AddCommandTab(type, Title);
                        }

                        // One box receives all five commands as toolbar items; five further boxes
                        // are then added to the tab with nothing in them.
                        CommandTabBox cmdBox = tab.AddCommandTabBox();
                        cmdBox?.AddCommands(idlist, taskList);

                        _ = tab.AddCommandTabBox();
                        _ = tab.AddCommandTabBox();
                        _ = tab.AddCommandTabBox();
                        _ = tab.AddCommandTabBox();
                        _ = tab.AddCommandTabBox();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and the rest of the setup is skipped, so the group and
                // tabs may be only partly built.
                Log.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Writes message to the main frame's status bar; returns quietly when the add-in is
        /// unloaded or the frame is unavailable, and logs other errors.
        /// </summary>
        public void SetStatusMessage(string message, bool isAdd = false)
        {
            try
            {
                if (SwApp == null)
                    return;

                Frame iFrame = SwApp.Frame() as Frame;

                if (iFrame != null)
                {
                    iFrame.SetStatusBarText(message);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Remove Command Manager to SW
        /// CommandManagerを削除します。
        /// </summary>
        public void RemoveCommandMgr()
        {
            // Needs iCmdMgr from ConnectToSW; the ID must equal cmdGroupID in AddCommandMgr.
            iCmdMgr.RemoveCommandGroup(564236);
        }

        /// <summary>
        /// Add PropertyManagerPage
        /// PMPを追加します。
        /// </summary>
        public bool AddPMP()
        {
            // Creates a UserPMPage bound to this add-in and keeps it in ppage; RemovePMP only
            // drops that reference.
            ppage = new UserPMPage(this);
            return true;
        }

        /// <summary>
        /// Remove PropertyManagerPage
        /// PMPを削除します。
        /// </summary>
        public bool RemovePMP()
        {
            ppage = null;
            return true;
        }

        /// <summary>
        /// Get the RefreshFilePaths
        /// リフレッシュファイルパスを取得します。
        /// </summary>
        public bool GetResultFilePaths(out string[] filepaths)
        {
            // filepaths stays null on every false return.
            filepaths = null;
            try
            {
                // The helper leaves its list of affected paths in this file; no file means nothing
                // to refresh.
                if (!PathIO.ExistsFile(Const.MUTEX_RESULTS))
                    return false;

                string out_message;
                object setting = new object();

                // The file must hold a serialized string array; a failed load or a null result
                // gives false.
                if (PathIO.LoadXmlFile(Const.MUTEX_RESULTS, typeof(string[]), ref setting, out out_message))
                {
                    filepaths = setting as string[];
                    return filepaths != null;
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // The file is deleted in finally whatever the outcome, so a later command never
                // reads an older list.
                if (PathIO.ExistsFile(Const.MUTEX_RESULTS))
                {
                    PathIO.DeleteFile(Const.MUTEX_RESULTS, false);
                }
            }
        }

        #region 「最新の取得」
        /// <summary>
        /// Enable callback for the download item: 0 greys it out, 1 enables it. It needs the
        /// function switched on, a saved active document with a tracked handler, and the file
        /// present on the server.
        /// </summary>
        public int EnableDownload()
        {
            if (!enableMutex) return 0;

            ModelDoc2 modeldoc = GetModelDoc();
            // A document that was never saved has an empty path and cannot be managed.
            if (modeldoc == null || string.IsNullOrEmpty(modeldoc.GetPathName()))
            {
                return 0;
            }

            DocumentEventHandler doc = GetDocHandler(modeldoc);
            if (doc == null)
            {
                return 0;
            }

            // A handler that reports the function off is refreshed once; if it is still off the
            // shared flag turns false, which greys out all five items for every document until
            // CheckEnableMutex or a new ConnectToSW reloads the setting.
            if (!doc.IsEnabledMutex)
            {
                doc.RefreshStatus();
                enableMutex = doc.IsEnabledMutex;
                if (!enableMutex)
                {
                    return 0;
                }
            }
            return doc.IsExistServer ? 1 : 0;
        }

        /// <summary>
        /// Toolbar callback: rechecks the setting, showing an error when it is off, then downloads
        /// the active document's path.
        /// </summary>
        public void DownloadCommand()
        {
            if (!CheckEnableMutex()) return;

            DownloadCommand(new string[] { GetFilePath() });
        }

        /// <summary>
        /// Runs the helper with /Download, or /AutoDownload when autoexec is true as from
        /// FileOpenPreNotify, and returns true only when its exit code equals Const.EXTERN_TRUE.
        /// </summary>
        public bool DownloadCommand(string[] paths, bool autoexec = false)
        {
            if (SwApp == null) return false;

            IntPtr hwnd = GetFrameHWnd();
            // The main window handle goes on the helper's command line; without one no command is
            // run.
            if (hwnd == IntPtr.Zero) return false;

            try
            {
                string path = string.Empty;
                foreach (string filepath in paths)
                {
                    // Each path is quoted and prefixed with a space; a trailing backslash is
                    // trimmed because a backslash before the closing quote would escape it in
                    // Windows argument parsing. For C:\w\a.sldprt and window 1234 the arguments
                    // become /Download 1234 "C:\w\a.sldprt".
                    path += string.Format(" \"{0}\"", filepath.TrimEnd('\\'));
                }

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetLorvaToPath();
                startInfo.Arguments = string.Format("{0} {1}{2}", autoexec ? "/AutoDownload" : "/Download", hwnd, path);

                using (Process p = Process.Start(startInfo))
                {
                    // Utility.WaitEvents receives a lambda that shows the wait cursor and reports
                    // whether the helper is still running.
                    Utility.WaitEvents(() =>
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        return !p.HasExited;
                    }, -1);
                    // The cursor is reset only once the wait has ended.
                    Cursor.Current = Cursors.Default;

                    string[] newFiles;
                    if (GetResultFilePaths(out newFiles))
                    {
                        // The requested paths plus those the helper reported, without duplicates:
                        // {a} and {a, b} give {a, b}. Matching open documents and the panel are
                        // refreshed with this list.
                        var filepaths = paths.Concat(newFiles).Distinct().ToArray();
                        RefreshDocumnetStatus(filepaths);
                        taskPaneHost?.Call_PanelRefresh(filepaths);
                    }
                    return p.ExitCode == Const.EXTERN_TRUE;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
            finally
            {
                // The main window is reactivated after the helper finishes, also when an error
                // occurred.
                Utility.ActiveWindow(hwnd);
            }
        }
        #endregion

        #region 「編集ドキュメントを開く」        
        /// <summary>
        /// Opens the given paths through the helper's /Show switch and waits for it; afterwards it
        /// reads the result file and refreshes like the download command. Paths are quoted as
        /// given, with no backslash trimming.
        /// </summary>
        public bool ShowCommand(string[] paths, ref string[] resultspaths)
        {
            if (SwApp == null) return false;

            IntPtr hwnd = GetFrameHWnd();
            if (hwnd == IntPtr.Zero) return false;

            try
            {
                string path = string.Empty;
                foreach (string filepath in paths)
                {
                    path += string.Format(" \"{0}\"", filepath);
                }

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetLorvaToPath();
                // For two paths the arguments read /Show 1234 "C:\w\a.sldprt" "C:\w\b.sldasm".
                startInfo.Arguments = string.Format("{0} {1}{2}", "/Show", hwnd, path);

                using (Process p = Process.Start(startInfo))
                {
                    Utility.WaitEvents(() =>
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        return !p.HasExited;
                    }, -1);
                    Cursor.Current = Cursors.Default;

                    string[] newFiles;
                    if (GetResultFilePaths(out newFiles))
                    {
                        var filepaths = paths.Concat(newFiles).Distinct().ToArray();
                        RefreshDocumnetStatus(filepaths);
                        taskPaneHost?.Call_PanelRefresh(filepaths);
                    }
                    return p.ExitCode == Const.EXTERN_TRUE;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
        }

        #endregion

        #region 「修正版を作成・ロック」
        /// <summary>
        /// Same flow as ShowCommand with the /Edit switch: quote paths, wait for the helper,
        /// refresh from the result file, and report success by exit code.
        /// </summary>
        public bool EditCommand(string[] paths, ref string[] resultspaths)
        {
            if (SwApp == null) return false;

            IntPtr hwnd = GetFrameHWnd();
            if (hwnd == IntPtr.Zero) return false;

            try
            {
                string path = string.Empty;
                foreach (string filepath in paths)
                {
                    path += string.Format(" \"{0}\"", filepath);
                }

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetLorvaToPath();
                startInfo.Arguments = string.Format("{0} {1}{2}", "/Edit", hwnd, path);

                using (Process p = Process.Start(startInfo))
                {
                    Utility.WaitEvents(() =>
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        return !p.HasExited;
                    }, -1);
                    Cursor.Current = Cursors.Default;

                    string[] newFiles;
                    if (GetResultFilePaths(out newFiles))
                    {
                        var filepaths = paths.Concat(newFiles).Distinct().ToArray();
                        RefreshDocumnetStatus(filepaths);
                        taskPaneHost?.Call_PanelRefresh(filepaths);
                    }
                    return p.ExitCode == Const.EXTERN_TRUE;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
        }
        #endregion

        #region 「フォルダーを編集」
        /// <summary>
        /// Starts the second helper from GetTLMutexPath with the quoted folder and returns true as
        /// soon as it has started, without waiting; disposing the Process object does not stop the
        /// program.
        /// </summary>
        public bool FileManager(string folderpath)
        {
            if (SwApp == null) return false;

            IntPtr hwnd = GetFrameHWnd();
            if (hwnd == IntPtr.Zero) return false;

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetTLMutexPath();
                startInfo.Arguments = string.Format("\"{0}\"", folderpath);

                using (Process.Start(startInfo))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
        }

        #endregion

        #region 「チェックアウト」
        /// <summary>
        /// Same checks as EnableDownload, and additionally the item is greyed out whenever
        /// IsCheckout has a value, true or false.
        /// </summary>
        public int EnableCheckout()
        {
            if (!enableMutex) return 0;

            ModelDoc2 modeldoc = GetModelDoc();
            if (modeldoc == null || string.IsNullOrEmpty(modeldoc.GetPathName()))
            {
                return 0;
            }
            DocumentEventHandler doc = GetDocHandler(modeldoc);
            if (doc == null)
            {
                return 0;
            }

            if (!doc.IsEnabledMutex)
            {
                doc.RefreshStatus();
                enableMutex = doc.IsEnabledMutex;
                if (!enableMutex)
                {
                    return 0;
                }
            }
            if (doc.IsCheckout != null) return 0;//checkoutしている場合

            return doc.IsExistServer ? 1 : 0;
        }

        /// <summary>
        /// Toolbar callback: rechecks the setting, then checks out the active document's path.
        /// </summary>
        public void CheckoutCommand()
        {
            if (!CheckEnableMutex()) return;

            CheckoutCommand(new string[] { GetFilePath() });
        }

        /// <summary>
        /// Runs the helper with /Checkout and the trimmed, quoted paths, then refreshes from its
        /// result file.
        /// </summary>
        public bool CheckoutCommand(string[] paths)
        {
            if (SwApp == null) return false;

            IntPtr hwnd = GetFrameHWnd();
            if (hwnd == IntPtr.Zero) return false;

            try
            {
                string path = string.Empty;
                foreach (string filepath in paths)
                {
                    path += string.Format(" \"{0}\"", filepath.TrimEnd('\\'));
                }

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetLorvaToPath();
                startInfo.Arguments = string.Format("{0} {1}{2}", "/Checkout", hwnd, path);

                using (Process p = Process.Start(startInfo))
                {
                    Utility.WaitEvents(() =>
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        return !p.HasExited;
                    }, -1);
                    Cursor.Current = Cursors.Default;

                    string[] newFiles;
                    if (GetResultFilePaths(out newFiles))
                    {
                        var filepaths = paths.Concat(newFiles).Distinct().ToArray();
                        RefreshDocumnetStatus(filepaths);
                        taskPaneHost?.Call_PanelRefresh(filepaths);
                    }
                    return p.ExitCode == Const.EXTERN_TRUE;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
        }
        #endregion

        #region 「チェックイン」
        /// <summary>
        /// Enabled for a work file that exists locally but not on the server, or for a server
        /// document whose IsCheckout is true; a null IsCheckout greys it out.
        /// </summary>
        public int EnableCheckin()
        {
            if (!enableMutex) return 0;

            ModelDoc2 modeldoc = GetModelDoc();
            if (modeldoc == null || string.IsNullOrEmpty(modeldoc.GetPathName()))
            {
                return 0;
            }
            DocumentEventHandler doc = GetDocHandler(modeldoc);
            if (doc == null)
            {
                return 0;
            }

            if (!doc.IsEnabledMutex)
            {
                doc.RefreshStatus();
                enableMutex = doc.IsEnabledMutex;
                if (!enableMutex)
                {
                    return 0;
                }
            }

            if (!doc.IsExistServer && doc.IsExistWork)
            {
                return 1;
            }

            if (doc.IsCheckout == null) return 0;
            else return doc.IsCheckout.Value ? 1 : 0;
        }

        /// <summary>
        /// Toolbar callback that first makes sure the active document is saved before checking it
        /// in.
        /// </summary>
        public void CheckinCommand()
        {
            if (!CheckEnableMutex()) return;

            string path = GetFilePath();

            // An empty path means the document was never saved; GetSaveFlag true means it has
            // unsaved changes. Either case prompts the user.
            if (string.IsNullOrEmpty(path) || SwApp.IActiveDoc2.GetSaveFlag())
            {
                CheckinType type = Message.ShowQuestionCheckinFile(GetFrameHWnd(), "作業ファイルが保存されていません。");
                if (type == CheckinType.eCancel)
                {
                    return;
                }
                else if (type == CheckinType.eOverwrite)
                {
                    // On eOverwrite, runs command 2 through the document's extension, then
                    // re-reads the path and save flag and gives up if the document is still
                    // unsaved or unnamed.
                    SwApp.IActiveDoc2.Extension.RunCommand(2, string.Empty);

                    path = GetFilePath();
                    if (string.IsNullOrEmpty(path) || SwApp.IActiveDoc2.GetSaveFlag())
                    {
                        return;
                    }
                }
            }

            // A saved document, or any answer other than eCancel and eOverwrite, goes on to check
            // in with the current path.
            CheckinCommand(new string[] { path });
        }

        /// <summary>
        /// Runs the helper with /Checkin, refreshes from its result file and reactivates the main
        /// window in finally.
        /// </summary>
        public bool CheckinCommand(string[] paths)
        {
            if (SwApp == null) return false;

            IntPtr hwnd = GetFrameHWnd();
            bool enableUploadBase = false;

            try
            {
                string path = string.Empty;
                foreach (string filepath in paths)
                {
                    path += string.Format(" \"{0}\"", filepath.TrimEnd('\\'));
                }

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetLorvaToPath();
                startInfo.Arguments = string.Format("{0} {1}{2}", "/Checkin", hwnd, path);

                using (Process p = Process.Start(startInfo))
                {
                    Utility.WaitEvents(() =>
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        return !p.HasExited;
                    }, -1);
                    Cursor.Current = Cursors.Default;

                    string[] newFiles;
                    if (GetResultFilePaths(out newFiles))
                    {
                        var filepaths = paths.Concat(newFiles).Distinct().ToArray();
                        RefreshDocumnetStatus(filepaths);
                        taskPaneHost?.Call_PanelRefresh(filepaths);
                    }
                    return p.ExitCode == Const.EXTERN_TRUE;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
            finally
            {
                Utility.ActiveWindow(hwnd);
            }
        }
        #endregion

        #region 「チェックアウトの取り消し」
        /// <summary>
        /// Enabled only when the document's IsCheckout is true; null or false greys the item out.
        /// </summary>
        public int EnableCancel()
        {
            if (!enableMutex) return 0;

            ModelDoc2 modeldoc = GetModelDoc();
            if (modeldoc == null || string.IsNullOrEmpty(modeldoc.GetPathName()))
            {
                return 0;
            }
            DocumentEventHandler doc = GetDocHandler(modeldoc);
            if (doc == null)
            {
                return 0;
            }

            if (!doc.IsEnabledMutex)
            {
                doc.RefreshStatus();
                enableMutex = doc.IsEnabledMutex;
                if (!enableMutex)
                {
                    return 0;
                }
            }

            if (doc.IsCheckout == null) return 0;

            return doc.IsCheckout.Value ? 1 : 0;
        }

        /// <summary>
        /// Toolbar callback: rechecks the setting, then cancels the check-out of the active
        /// document.
        /// </summary>
        public void CancelCommand()
        {
            if (!CheckEnableMutex()) return;

            CancelCommand(new string[] { GetFilePath() });
        }

        /// <summary>
        /// Runs the helper with /Cancel and the trimmed, quoted paths, then refreshes from its
        /// result file.
        /// </summary>
        public bool CancelCommand(string[] paths)
        {
            if (SwApp == null) return false;

            IntPtr hwnd = GetFrameHWnd();
            if (hwnd == IntPtr.Zero) return false;

            try
            {
                string path = string.Empty;
                foreach (string filepath in paths)
                {
                    path += string.Format(" \"{0}\"", filepath.TrimEnd('\\'));
                }

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetLorvaToPath();
                startInfo.Arguments = string.Format("{0} {1}{2}", "/Cancel", hwnd, path);

                using (Process p = Process.Start(startInfo))
                {
                    Utility.WaitEvents(() =>
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        return !p.HasExited;
                    }, -1);
                    Cursor.Current = Cursors.Default;

                    string[] newFiles;
                    if (GetResultFilePaths(out newFiles))
                    {
                        var filepaths = paths.Concat(newFiles).Distinct().ToArray();
                        RefreshDocumnetStatus(filepaths);
                        taskPaneHost?.Call_PanelRefresh(filepaths);
                    }
                    return p.ExitCode == Const.EXTERN_TRUE;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
        }
        #endregion

        #region 「フォルダー削除」
        /// <summary>
        /// Sends the folder, with its trailing backslash trimmed, to the helper's /Delete switch,
        /// the same switch DeleteCommand uses for files; no result file is read and no document is
        /// refreshed.
        /// </summary>
        public bool DeleteFolderCommand(string folder)
        {
            if (SwApp == null) return false;

            IntPtr hwnd = GetFrameHWnd();
            if (hwnd == IntPtr.Zero) return false;

            try
            {
                folder = folder.TrimEnd('\\');

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetLorvaToPath();
                startInfo.Arguments = string.Format("{0} {1} \"{2}\"", "/Delete", hwnd, folder);

                using (Process p = Process.Start(startInfo))
                {
                    Utility.WaitEvents(() =>
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        return !p.HasExited;
                    }, -1);
                    Cursor.Current = Cursors.Default;

                    return p.ExitCode == Const.EXTERN_TRUE;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
        }
        #endregion

        #region 「ファイル削除」
        /// <summary>
        /// Sends the quoted file paths to the helper's /Delete switch and waits; the return value
        /// comes from the exit code only.
        /// </summary>
        public bool DeleteCommand(string[] filepaths)
        {
            if (SwApp == null) return false;

            IntPtr hwnd = GetFrameHWnd();
            if (hwnd == IntPtr.Zero) return false;

            try
            {
                string path = string.Empty;
                foreach (string filepath in filepaths)
                {
                    path += string.Format(" \"{0}\"", filepath);
                }

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetLorvaToPath();
                startInfo.Arguments = string.Format("{0} {1}{2}", "/Delete", hwnd, path);

                using (Process p = Process.Start(startInfo))
                {
                    Utility.WaitEvents(() =>
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        return !p.HasExited;
                    }, -1);
                    Cursor.Current = Cursors.Default;

                    return p.ExitCode == Const.EXTERN_TRUE;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Calls RefreshStatus on the handler of each tracked document whose name, as given by
        /// PathIO.GetName, ends one of the given paths, ignoring case: a name Bracket.SLDPRT
        /// matches C:\x\bracket.sldprt in any folder. Documents without a path are skipped, and a
        /// failure on one document is logged while the loop continues.
        /// </summary>
        public void RefreshDocumnetStatus(string[] filepath)
        {
            foreach (ModelDoc2 mod in this.openDocs.Keys)
            {
                try
                {
                    string filename = PathIO.GetName(mod.GetPathName());
                    if (string.IsNullOrEmpty(filename))
                    {
                        continue;
                    }

                    if (!filepath.Any(path => path.EndsWith(filename, StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    DocumentEventHandler doc = this.openDocs[mod] as DocumentEventHandler;
                    if (doc == null)
                    {
                        continue;
                    }
                    doc.RefreshStatus();
                }
                catch (Exception ex)
                {
                    Log.WriteLine(ex);
                }
            }
        }

        #region 「履歴表示」
        /// <summary>
        /// Same checks as EnableDownload: the item is enabled only when the active document's file
        /// is on the server.
        /// </summary>
        public int EnableHistory()
        {
            if (!enableMutex) return 0;

            ModelDoc2 modeldoc = GetModelDoc();
            if (modeldoc == null || string.IsNullOrEmpty(modeldoc.GetPathName()))
            {
                return 0;
            }
            DocumentEventHandler doc = GetDocHandler(modeldoc);
            if (doc == null)
            {
                return 0;
            }
            if (!doc.IsEnabledMutex)
            {
                doc.RefreshStatus();
                enableMutex = doc.IsEnabledMutex;
                if (!enableMutex)
                {
                    return 0;
                }
            }

            return doc.IsExistServer ? 1 : 0;
        }

        /// <summary>
        /// Toolbar callback: rechecks the setting, then shows the history of the active document.
        /// </summary>
        public void HistoryCommand()
        {
            if (!CheckEnableMutex()) return;

            HistoryCommand(GetFilePath());
        }

        /// <summary>
        /// Runs the helper with /History for one path; an empty path, as for an unsaved document,
        /// returns false before anything starts. No wait cursor is shown and no result file is
        /// read.
        /// </summary>
        public bool HistoryCommand(string filepath)
        {
            if (SwApp == null) return false;
            if (string.IsNullOrEmpty(filepath)) return false;

            IntPtr hwnd = GetFrameHWnd();
            if (hwnd == IntPtr.Zero) return false;

            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = GetLorvaToPath();
                startInfo.Arguments = string.Format("{0} {1} \"{2}\"", "/History", hwnd, filepath);

                using (Process p = Process.Start(startInfo))
                {
                    Utility.WaitEvents(() => !p.HasExited, -1);

                    return p.ExitCode == Const.EXTERN_TRUE;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Return the file path of the LorvaTo.
        /// LorvaToのファイル名を返します。
        /// </summary>
        private string GetLorvaToPath()
        {
            // On error this returns an empty string; Process.Start with an empty FileName then
            // throws, and the caller logs it and shows the error.
            try
            {
                string path = Assembly.GetExecutingAssembly().Location;
                // The helper is expected to be next to this DLL. Only the file name is replaced,
                // for example ...\TLSWAddin.dll becomes ...\LorvaTo.exe.
                return path.Replace("TLSWAddin.dll", "LorvaTo.exe");
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Return the file path of the TLMutex.
        /// TlMutexのファイル名を返します。
        /// </summary>
        private string GetTLMutexPath()
        {
            // Same replacement as GetLorvaToPath, giving TLMutex.exe in the folder of this DLL.
            try
            {
                string path = Assembly.GetExecutingAssembly().Location;
                return path.Replace("TLSWAddin.dll", "TLMutex.exe");
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Return the OverlayType of File.
        /// ファイルのステータスを取得します。
        /// </summary>
        public static OverlayType GetOverlayType(string path)
        {
            // Asks the shared server for the file's status; the number is cast to OverlayType only
            // when the server sets the flag. An unavailable server, an unset flag or any exception
            // give eNone.
            try
            {
                TLServerLib.ITLServer server = GetTLServer();
                if (server != null)
                {
                    long type;
                    bool value;
                    server.GetStatusType(path, out type, out value);

                    if (value)
                    {
                        return (OverlayType)type;
                    }
                }
                return OverlayType.eNone;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return OverlayType.eNone;
            }
        }

        /// <summary>
        /// Return the Window Handle of Main.
        /// メインウィンドウのウィンドウハンドルを返します。
        /// </summary>
        private IntPtr GetFrameHWnd()
        {
            // Picks the 64-bit handle getter on a 64-bit OS and the 32-bit one otherwise; returns
            // zero when unloaded, without a frame or on error, which makes the command methods
            // stop.
            try
            {
                if (SwApp == null) return IntPtr.Zero;

                Frame frame = SwApp.IFrameObject();
                if (frame == null)
                    return IntPtr.Zero;

                if (Environment.Is64BitOperatingSystem)
                {
                    return new IntPtr(frame.GetHWndx64());
                }
                else
                {
                    return new IntPtr(frame.GetHWnd());
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Return the file path of current document.
        /// カレントドキュメントのファイルパスを返します。
        /// </summary>
        private string GetFilePath()
        {
            // Empty when unloaded or with no active document; GetPathName is also empty for a
            // document never saved.
            if (SwApp == null)
                return string.Empty;

            ModelDoc2 doc = iSwApp.IActiveDoc2;

            if (doc == null)
                return string.Empty;

            return doc.GetPathName();
        }

        /// <summary>
        /// Return the current document.
        /// カレントドキュメントを返します。
        /// </summary>
        private ModelDoc2 GetModelDoc()
        {
            // Null when unloaded or when no document is active.
            if (SwApp == null)
                return null;

            return iSwApp.IActiveDoc2;
        }

        /// <summary>
        /// Return a docunment event-handler.
        /// ドキュメントのイベントハンドラを返します。
        /// </summary>
        private DocumentEventHandler GetDocHandler(ModelDoc2 doc)
        {
            // Null for a document not in openDocs, for example one of an unsupported type.
            if (!openDocs.ContainsKey(doc))
                return null;

            DocumentEventHandler handler = openDocs[doc] as DocumentEventHandler;
            if (handler == null)
                return null;

            return handler;
        }

        /// <summary>
        /// Return the status of Mutex Function.
        /// ファイル管理機能が有効かどうかを返します。
        /// </summary>
        public bool CheckEnableMutex()
        {
            // Reloads the setting into the shared flag, so a command also re-enables the Enable*
            // callbacks once the function is switched back on; shows an error when it is off.
            enableMutex = IsEnableMutex;
            if (!enableMutex)
            {
                Message.ShowError(GetFrameHWnd(), "ファイル管理機能が有効になっていません。");
            }
            return enableMutex;
        }

        /// <summary>
        /// Attaches event, called from connectToSW.
        /// ConnectToSWからイベントのアタッチします。
        /// </summary>
        public bool AttachEventHandlers()
        {
            // Hooks application events first, then every document that is already open.
            AttachSwEvents();
            AttachEventsToAllDocuments();
            return true;
        }

        /// <summary>
        /// Attaches event to all document. 
        /// ドキュメントすべてにイベントをアタッチします。
        /// </summary>
        public void AttachEventsToAllDocuments()
        {
            // Walks the application's document chain; documents already tracked are skipped, so
            // repeated calls only add newly opened ones.
            ModelDoc2 modDoc = (ModelDoc2)iSwApp.GetFirstDocument();
            while (modDoc != null)
            {
                if (!openDocs.Contains(modDoc))
                {
                    AttachModelDocEventHandler(modDoc);
                }
                modDoc = (ModelDoc2)modDoc.GetNext();
            }
        }

        /// <summary>
        /// Attaches ModelDoc event, called from AttachEventsToAllDocuments.
        /// AttachEventsToAllDocumentsからモデルドキュメントのイベントをアタッチします。
        /// </summary>
        public bool AttachModelDocEventHandler(ModelDoc2 modDoc)
        {
            // Returns true for a document that is already tracked without creating a second
            // handler.
            if (modDoc == null)
                return false;

            DocumentEventHandler docHandler = null;

            if (!openDocs.Contains(modDoc))
            {
                // The cast selects the SolidWorks GetType that returns the document type as an
                // int, not object.GetType().
                switch (((IModelDoc2)modDoc).GetType())
                {
                    case (int)swDocumentTypes_e.swDocPART:
                        docHandler = new PartEventHandler(modDoc, this);
                        break;
                    case (int)swDocumentTypes_e.swDocASSEMBLY:
                        docHandler = new AssemblyEventHandler(modDoc, this);
                        break;
                    case (int)swDocumentTypes_e.swDocDRAWING:
                        docHandler = new DrawingEventHandler(modDoc, this);
                        break;
                }

                // Any other document type is not tracked and the caller gets false.
                if (docHandler == null)
                    return false; //Unsupported doc type

                docHandler.AttachEventHandlers();
                // The handler is attached before the document is added, so only attached handlers
                // are in the table.
                openDocs.Add(modDoc, docHandler);
            }

            return true;
        }

        /// <summary>
        /// Detaches ModelDoc event, called FileCloseNotify.
        /// FileCloseNotifyからモデルドキュメントのイベントを削除します。
        /// </summary>
        public bool DetachModelEventHandler(ModelDoc2 modDoc)
        {
            // Only removes the table entry; afterwards GetDocHandler returns null for this
            // document and its Enable* callbacks grey out. A key that is not in the table is
            // ignored.
            DocumentEventHandler docHandler;

            docHandler = (DocumentEventHandler)openDocs[modDoc];
            openDocs.Remove(modDoc);
            modDoc = null;
            docHandler = null;
            return true;
        }

        /// <summary>
        /// Detaches all events.
        /// すべてのイベントを削除します。
        /// </summary>
        public bool DetachEventHandlers()
        {
            // Application events are detached first, then each document handler; entries are left
            // in openDocs.
            DetachSwEvents();

            DocumentEventHandler docHandler;
            int count = openDocs.Count;
            object[] modDocs = new Object[count];
            // Iterates a copy of the keys, so the loop does not enumerate the Hashtable itself.
            openDocs.Keys.CopyTo(modDocs, 0);

            foreach (ModelDoc2 modDoc in modDocs)
            {
                docHandler = (DocumentEventHandler)openDocs[modDoc];
                docHandler.DetachEventHandlers();
                docHandler = null;
            }

            return true;
        }

        /// <summary>
        /// Called when active document is changed, "NotifyHandler".
        /// アクティブドキュメントが変更時、SWから呼ばれます(変更→アドインではない)
        /// </summary>
        public int OnDocChange()
        {
            // Clearing the remembered answer makes the next stale file in another document ask
            // again.
            overwrite = null;
            return EXIT_TRUE;
        }

        /// <summary>
        /// Called when document is loaded.
        /// ドキュメントが読み込みされた際、呼ばれます。
        /// </summary>
        public int OnDocLoad(string docTitle, string docPath)
        {
            // Nothing is done on load; document handlers are attached by the open and new
            // notifications instead.
            return EXIT_TRUE;
        }

        /// <summary>
        /// Called when document is opened(FileOpenPostNotify from this class).
        /// ドキュメントが開かれた際(NewPart処理が存在する為)、FileOpenPostNotifyから呼ばれます。
        /// </summary>
        private int FileOpenPostNotify(string FileName)
        {
            // Rescans all documents after an open, which also catches documents opened along with
            // the file.
            AttachEventsToAllDocuments();
            return EXIT_TRUE;
        }

        /// <summary>
        /// Called when document is opened(FileOpenPreNotify from SolidWorks.Interop.sldworks.IPartDocEvents_FileOpenPreNotifyEvent).
        /// ドキュメントが開かれた際、SWから(バインドを利用して)呼ばれます。
        /// </summary>
        private int FileOpenPreNotify(string FileName)
        {
            // Acts only on files on a local drive whose server status is eRefresh; other files
            // open without a question.
            if (PathIO.IsLocalDrive(FileName) && GetOverlayType(FileName) == OverlayType.eRefresh)
            {
                OverwriteType type = OverwriteType.eOverwrite;

                if (overwrite != null)
                {
                    // A remembered answer is reused without asking.
                    type = (OverwriteType)overwrite;
                }
                else
                {
                    string message = string.Format("{0} \n更新されたドキュメントが共有フォルダーに存在します。\n\n最新を取得しますか？", FileName);
                    type = Message.ShowQuestionOverwriteFile(GetFrameHWnd(), message);

                    // An answer with eAll but without eOverwrite is remembered, so later stale
                    // files skip the download silently until OnDocChange; an answer containing
                    // eOverwrite is not remembered and the next file asks again.
                    if (!type.HasFlag(OverwriteType.eOverwrite) && type.HasFlag(OverwriteType.eAll))
                    {
                        overwrite = type;
                    }

                }
                if (type.HasFlag(OverwriteType.eOverwrite))
                {
                    // Downloads with /AutoDownload before the file is opened.
                    DownloadCommand(new string[] { FileName }, true);
                }
            }

            return EXIT_TRUE;
        }


        /// <summary>
        /// Called when a new document is opened(FileOpenPostNotify from SolidWorks.Interop.sldworks.ISldWorksEvents_FileNewNotifyEvent).
        /// ドキュメントが新規作成された際、呼ばれます。
        /// </summary>
        public int OnFileNew(object newDoc, int docType, string templateName)
        {
            // A new document is tracked by rescanning all documents, the same as after an open.
            AttachEventsToAllDocuments();
            return EXIT_TRUE;
        }

        /// <summary>
        /// Called when document is saved.
        /// 保存した際、SWから(バインドを利用して)呼ばれます。
        /// </summary>
        public int OnModelChange()
        {
            // Returns without doing anything.
            return EXIT_TRUE;
        }

        /// <summary>
        /// ITLServerのオブジェクトを取得します。
        /// </summary>
        private static void CreateTLServer()
        {
            // On failure the field is set to null, so GetTLServer can return null.
            try
            {
                tlServer = Microsoft.VisualBasic.Interaction.CreateObject("ZallevelObmeLix.TLServer") as TLServerLib.ITLServer;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                tlServer = null;
            }
        }

        /// <summary>
        /// ITLServerのオブジェクトを返します。
        /// </summary>
        public static TLServerLib.ITLServer GetTLServer()
        {
            // Connected is used as a probe; any exception, including one from a null field,
            // releases the old object and creates a new one, which may be null.
            try
            {
                bool connected;
                tlServer.Connected(out connected);
                return tlServer;
            }
            catch
            {
                if (tlServer != null)
                {
                    Marshal.ReleaseComObject(tlServer);
                }
                CreateTLServer();
                return tlServer;
            }
        }

        /// <summary>
        /// ITLSWSearchのオブジェクトを取得します。
        /// </summary>
        private static void CreateTLSWSearch()
        {
            // On failure the field is set to null, so GetTLSWSearch can return null.
            try
            {
                tlSWSearch = Microsoft.VisualBasic.Interaction.CreateObject("ZallevelObmeLix.TLSWSearch") as TLSWSearchLib.ITLSWSearch;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                tlSWSearch = null;
            }
        }

        /// <summary>
        /// ITLSWSearchのオブジェクトを返します。
        /// </summary>
        public static TLSWSearchLib.ITLSWSearch GetTLSWSearch()
        {
            // Same probe and re-create steps as GetTLServer, for the search object.
            try
            {
                bool connected;
                tlSWSearch.Connected(out connected);
                return tlSWSearch;
            }
            catch
            {
                if (tlSWSearch != null)
                {
                    Marshal.ReleaseComObject(tlSWSearch);
                }
                CreateTLSWSearch();
                return tlSWSearch;
            }
        }

        /// <summary>
        /// ドキュメントを開く
        /// </summary>
        /// <param name="swApp"></param>
        /// <param name="filepath"></param>
        public static void OpenDoc(ISldWorks swApp, string filepath)
        {
            if (swApp == null)
                return;

            if (string.IsNullOrEmpty(filepath))
                return;

            // The document type follows the extension, ignoring case: x.sldasm opens as an
            // assembly; any other extension keeps swDocNONE.
            swDocumentTypes_e doctype = swDocumentTypes_e.swDocNONE;
            if (filepath.EndsWith(".SLDPRT", StringComparison.OrdinalIgnoreCase))
            {
                doctype = swDocumentTypes_e.swDocPART;
            }
            else if (filepath.EndsWith(".SLDASM", StringComparison.OrdinalIgnoreCase))
            {
                doctype = swDocumentTypes_e.swDocASSEMBLY;
            }
            else if (filepath.EndsWith(".SLDDRW", StringComparison.OrdinalIgnoreCase))
            {
                doctype = swDocumentTypes_e.swDocDRAWING;
            }

            if (doctype == swDocumentTypes_e.swDocNONE)
            {
                // Files that are not parts, assemblies or drawings go to OpenFile instead of
                // SolidWorks.
                OpenFile(filepath);
            }
            else
            {
                swApp.OpenDoc(filepath, (int)doctype);
            }
        }

        /// <summary>
        /// ファイルを開く
        /// </summary>
        /// <param name="filepath"></param>
        public static void OpenFile(string filepath)
        {
            try
            {
                if (string.IsNullOrEmpty(filepath))
                    return;

                if (!PathIO.ExistsFile(filepath))
                    return;

                // Starts the file itself, so the program associated with it opens it; the Process
                // object is disposed at once.
                using (Process.Start(filepath)) { }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// ドキュメントが開かれているか
        /// </summary>
        /// <param name="swApp"></param>
        /// <param name="filepath"></param>
        /// <param name="modeldoc"></param>
        /// <returns></returns>
        public static bool IsOpened(ISldWorks swApp, string filepath, out ModelDoc2 modeldoc)
        {
            // modeldoc is null whenever false is returned.
            modeldoc = null;

            if (swApp == null)
                return false;

            EnumDocuments2 enumdocs = swApp.EnumDocuments2();

            if (enumdocs == null)
                return false;

            // Reset starts from the first document; Next fetches one at a time until it yields
            // null.
            enumdocs.Reset();
            do
            {
                int count = -1;
                enumdocs.Next(1, out modeldoc, ref count);

                if (modeldoc != null)
                {
                    // Compares full paths ignoring case, so C:\W\A.SLDPRT matches c:\w\a.sldprt
                    // but a relative path does not.
                    if (string.Compare(modeldoc.GetPathName(), filepath, true) == 0)
                        return true;
                }
            } while (modeldoc != null);

            return false;
        }
        #endregion
    }
}
