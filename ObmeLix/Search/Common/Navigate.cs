/*
 * Finds Windows Explorer windows and drives them through the shell's COM browser objects. A window
 * counts as Explorer when its class name is CabinetWClass. GetCurrentWebBrowser matches a window
 * handle against the shell's window collection, and GetCurrentFolderPath turns that browser's
 * location URL into a local folder path. NavigateDir uses the same browser object to leave a
 * saved-search view, open a folder and refresh it. GetCurrentExplorerHwnd starts Explorer itself
 * when no window is open. Failures are logged and reported as false, empty strings or
 * Error.Message rather than thrown.
 */
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using ObmeLix.Common;
using ObmeLix.Search.Data;
using SHDocVw;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;


namespace ObmeLix.Search.Common
{
    public static class Navigate
    {
        /// <summary>
        /// Walks the top-level windows and stops at the first Explorer window whose folder path can
        /// be read, passing over windows that show no file-system location. Returning true from the
        /// callback continues the enumeration and false ends it. An exception also ends the search;
        /// exhwnd is then zero, because the handle is stored only just before a successful stop.
        /// Returns true only when a handle was found, and dir is then its local folder path.
        /// </summary>
        public static bool ForegroundExplorer(out IntPtr exhwnd, out string dir)
        {
            IntPtr exptr = IntPtr.Zero;
            string currentpath = string.Empty;
            Native.EnumWindows(
                (hExplorerWnd, lParam1) =>
                   {
                       try
                       {
                           StringBuilder sb = new StringBuilder(256);
                           Native.GetClassName(hExplorerWnd, sb, sb.Capacity);

                           StringBuilder title = new StringBuilder(256);
                           Native.GetWindowText(hExplorerWnd, title, title.Capacity);

                           if (sb.ToString() != "CabinetWClass")
                               return true;

                           currentpath = GetCurrentFolderPath(hExplorerWnd);
                           if (string.IsNullOrEmpty(currentpath))
                               return true;

                           exptr = hExplorerWnd;

                           return false;
                       }
                       catch (Exception ex)
                       {
                           Log.WriteLine(ex.ToString());
                           return false;
                       }
                   }, IntPtr.Zero);

            exhwnd = exptr;
            dir = currentpath;

            return exhwnd != IntPtr.Zero;
        }
        /// <summary>
        /// Returns the first Explorer window found regardless of what it shows; unlike
        /// ForegroundExplorer it does not require a readable folder path.
        /// </summary>
        public static bool GetEnumExplorerHwnd(out IntPtr ptr)
        {
            IntPtr exptr = IntPtr.Zero;

            Native.EnumWindows(
               (hExplorerWnd, lParam1) =>
               {
                   try
                   {
                       StringBuilder sb = new StringBuilder(256);
                       Native.GetClassName(hExplorerWnd, sb, sb.Capacity);

                       StringBuilder title = new StringBuilder(256);
                       Native.GetWindowText(hExplorerWnd, title, title.Capacity);

                       if (sb.ToString() != "CabinetWClass")
                           return true;

                       exptr = hExplorerWnd;

                       return false;
                   }
                   catch
                   {
                       return false;
                   }
               }, IntPtr.Zero);

            ptr = exptr;

            return ptr != IntPtr.Zero;
        }
        /// <summary>
        /// Climbs the parent chain from hwnd until it reaches a window of class CabinetWClass, so a
        /// handle to any child control inside Explorer resolves to its frame window. Returns false
        /// with expwnd zero when hwnd is zero or the chain ends at a window with no parent.
        /// </summary>
        public static bool GetExplorerHwnd(IntPtr hwnd, out IntPtr expwnd)
        {
            expwnd = IntPtr.Zero;

            if (hwnd == IntPtr.Zero)
                return false;

            StringBuilder sb = new StringBuilder(256);
            Native.GetClassName(hwnd, sb, sb.Capacity);

            if (sb.ToString() == "CabinetWClass")
            {
                expwnd = hwnd;
                return true;
            }

            return GetExplorerHwnd(Native.GetParent(hwnd), out expwnd);
        }
        public static bool RefreshExplorer(IntPtr hwnd)
        {
            // Gives up with false when no Explorer frame encloses hwnd. Otherwise the key press
            // and release are posted to hwnd itself, and the method returns true without waiting
            // for them to be handled.
            if (!GetExplorerHwnd(hwnd, out var exhwnd))
                return false;

            if (exhwnd == IntPtr.Zero)
                return false;

            // WM_KEYDOWN / WM_KEYUP (F5)
            Native.PostMessage(hwnd, 0x0100u, new IntPtr(0x74), IntPtr.Zero);
            Native.PostMessage(hwnd, 0x0101u, new IntPtr(0x74), IntPtr.Zero);

            return true;
        }
        /// <summary>
        /// Collects the folder of every Explorer window, because the callback returns true after
        /// each window. Paths are compared ignoring case, so windows on C:\Work and c:\work add one
        /// entry, kept in first-seen order. An exception inside the callback stops the enumeration,
        /// but the method still returns true with the paths gathered so far. Only an exception from
        /// the enumeration call itself returns false, with dirs left as an empty list.
        /// </summary>
        public static bool GetAllExplorerDirs(out List<string> dirs)
        {
            var KeepPathList = new List<string>();

            dirs = new List<string>();

            try
            {
                Native.EnumWindows(
                    (hExplorerWnd, lParam1) =>
                    {
                        try
                        {
                            StringBuilder sb = new StringBuilder(256);
                            Native.GetClassName(hExplorerWnd, sb, sb.Capacity);

                            StringBuilder title = new StringBuilder(256);
                            Native.GetWindowText(hExplorerWnd, title, title.Capacity);

                            if (sb.ToString() != "CabinetWClass")
                                return true;

                            var currentpath = GetCurrentFolderPath(hExplorerWnd);
                            if (!string.IsNullOrEmpty(currentpath))
                            {
                                var exist = KeepPathList.Any(o => string.Compare(o, currentpath, true) == 0);
                                if (!exist)
                                {
                                    KeepPathList.Add(currentpath);
                                }
                            }
                            return true;
                        }
                        catch
                        {
                            return false;
                        }
                    }, IntPtr.Zero);

            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return false;
            }

            dirs = KeepPathList;

            return true;
        }
        /// <summary>
        /// Returns true at once if any Explorer window exists, with its handle in exhandle.
        /// Otherwise it launches Explorer on dir, using C:\ when dir is null, empty or not an
        /// existing folder, then waits one second and enumerates once more. A window that takes
        /// longer to appear yields false. message is filled only when an exception is caught.
        /// </summary>
        public static bool GetCurrentExplorerHwnd(string dir, out IntPtr exhandle, out string message)
        {
            message = string.Empty;

            exhandle = IntPtr.Zero;

            try
            {
                if (!GetEnumExplorerHwnd(out exhandle))
                {
                    if (string.IsNullOrEmpty(dir) || !PathIO.ExistsFolder(dir))
                    {
                        dir = @"C:\";
                    }

                    // Disposing the Process object releases only the handle held by this process;
                    // the Explorer window it started stays open.
                    using (Process.Start("explorer", dir))
                    {
                        Thread.Sleep(1000);

                        if (!GetEnumExplorerHwnd(out exhandle))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                message = "Window Explorerのハンドルの取得に失敗しました。";
                return false;
            }
        }

        /// <summary>
        /// Moves the Explorer window sbHwnd to path. Any loading is stopped first, and if the
        /// browser is still busy when Utility.WaitEvents gives up, Stop is called again. Exceptions
        /// are logged and their message is stored in Error.Message. The window is activated in
        /// every case, including when no browser matches sbHwnd.
        /// </summary>
        public static void NavigateDir(string path, IntPtr sbHwnd)
        {
            try
            {
                SHDocVw.WebBrowser wb = GetCurrentWebBrowser(sbHwnd);

                if (wb == null)
                    return;

                wb.Stop();

                if (!Utility.WaitEvents(() => wb.Busy, 60))
                {
                    wb.Stop();
                }

                // ExplorerでMSFileを表示している場合の対処
                Utility.TryEvents(() =>
                {
                    // The first delegate leaves the current view by calling GoBack, or, when
                    // GoBack throws, by a navigation to the parent of path. It returns true early
                    // when there is no parent or that navigation also throws. The second delegate
                    // reports whether the window still shows an MS file. Utility.TryEvents decides
                    // how often they run.
                    try
                    {
                        try
                        {
                            wb.GoBack();
                        }
                        catch
                        {
                            try
                            {
                                var parentPath = PathIO.GetParentPath(path);
                                if (string.IsNullOrEmpty(parentPath))
                                    return true;

                                // navNoHistory keeps this intermediate step out of the window's
                                // back list.
                                Object n1 = BrowserNavConstants.navNoHistory;
                                Object n2 = System.Type.Missing;
                                Object n3 = System.Type.Missing;
                                Object n4 = System.Type.Missing;
                                wb.Navigate(parentPath, ref n1, ref n2, ref n3, ref n4);
                            }
                            catch
                            {
                                return true;
                            }
                        }

                        return Utility.WaitEvents(() => wb.Busy, 60);
                    }
                    finally
                    {
                        // Stop runs however the step ends, so no load of the intermediate location
                        // is still pending when path is opened.
                        wb.Stop();
                    }
                },
                () =>
                {
                    var temppath = GetCurrentFolderPath(sbHwnd);
                    if (MSFileDataManager.IsMSFile(temppath))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                });

                // Type.Missing fills the optional COM arguments of Navigate (flags, target frame,
                // post data, headers), so path opens with default behaviour.
                Object o1 = System.Type.Missing;
                Object o2 = System.Type.Missing;
                Object o3 = System.Type.Missing;
                Object o4 = System.Type.Missing;

                wb.Navigate(path, ref o1, ref o2, ref o3, ref o4);

                //Explorerのリフレッシュを行う
                o4 = RefreshConstants.REFRESH_COMPLETELY;
                // Refresh2 takes its level by reference as an object, so o4 is reused to carry
                // REFRESH_COMPLETELY.
                wb.Refresh2(ref o4);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
            }
            finally
            {
                Utility.ActiveWindow(sbHwnd);
            }
        }

        /// <summary>
        /// Flag values for the flags argument of WebBrowser.Navigate; this class uses navNoHistory.
        /// </summary>
        public enum BrowserNavConstants
        {
            navOpenInNewWindow = 0x1,
            navNoHistory = 0x2,
            navNoReadFromCache = 0x4,
            navNoWriteToCache = 0x8,
            navAllowAutosearch = 0x10,
            navBrowserBar = 0x20,
            navHyperlink = 0x40,
            navEnforceRestricted = 0x80,
            navNewWindowsManaged = 0x0100,
            navUntrustedForDownload = 0x0200,
            navTrustedForActiveX = 0x0400,
            navOpenInNewTab = 0x0800,
            navOpenInBackgroundTab = 0x1000,
            navKeepWordWheelText = 0x2000,
            navVirtualTab = 0x4000,
            navBlockRedirectsXDomain = 0x8000,
            navOpenNewForegroundTab = 0x10000
        }

        /// <summary>
        /// Levels for WebBrowser.Refresh2; NavigateDir passes REFRESH_COMPLETELY.
        /// </summary>
        public enum RefreshConstants
        {
            REFRESH_NORMAL = 0,
            REFRESH_IFEXPIRED = 1,
            REFRESH_COMPLETELY = 3,
        }
        /// <summary>
        /// Returns the shell browser object whose HWND equals sbHwnd, or null for a zero handle or
        /// no match. The shell window collection is created through COM on each call. The
        /// enumeration runs on a pool thread, where its exceptions are caught and logged, and the
        /// caller waits at most one second for it. The loop tries sbHwnd alone, because hwnd is
        /// cleared after one pass.
        /// </summary>
        private static WebBrowser GetCurrentWebBrowser(IntPtr sbHwnd)
        {

            if (sbHwnd == IntPtr.Zero)
                return null;

            SHDocVw.ShellWindows shellWindows =
            (SHDocVw.ShellWindows)
              (Activator.CreateInstance(
                  Marshal.GetTypeFromCLSID(new Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39"))));

            if (shellWindows == null)
                return null;

            var hwnd = sbHwnd;
            while (hwnd != IntPtr.Zero)
            {
                WebBrowser wb = null;

                // 例外：System.Runtime.InteropServices.SEHException: 外部コンポーネントで例外が発生しました。
                var task = Task.Run(() =>
                {
                    try
                    {
                        foreach (SHDocVw.WebBrowser browser in shellWindows)
                        {
                            // HWND is an integer property, so it is cast to IntPtr before
                            // comparing. If several browsers match, the last one in the collection
                            // wins.
                            if ((IntPtr)(browser.HWND) == hwnd)
                            {
                                wb = browser;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(ex.ToString());
                    }
                });

                task.Wait(1000);

                if (wb != null)
                    return wb;

                hwnd = IntPtr.Zero;
            }
            return null;
        }
        private static string GetCurrentFolderPath(IntPtr Hwnd)
        {
            try
            {
                WebBrowser wb = GetCurrentWebBrowser(Hwnd);

                if (wb == null)
                    return string.Empty;

                var locationUrl = wb.LocationURL;
                if (string.IsNullOrEmpty(locationUrl))
                    return string.Empty;

                Uri u = new Uri(locationUrl);
                if (!u.IsAbsoluteUri)
                    return string.Empty;

                return u.LocalPath;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                return string.Empty;
            }
        }
    }
}
