/*
 * Lets one process ask another to show a file open, file save or folder dialog through a single
 * shared object. A caller invokes one of the three Show methods, which forwards the request to the
 * handler subscribed to the matching event and returns its result and chosen path. Each method
 * first sets the path to empty. It returns false when no handler is subscribed, or when an
 * exception is logged and shown to the user.
 */
using System;
using ObmeLix.Common;

namespace ObmeLix.Remote
{
    /// <summary>
    /// Deriving from MarshalByRefObject means callers in another application domain reach this
    /// instance through a proxy instead of receiving a copy.
    /// </summary>
    public class TLFileDialogData : MarshalByRefObject

    {
        // アプリケーション間でやり取りするときのデータ
        public static readonly string FileTitle = "TLStandalone";
        public static readonly string Server = "Zallevel.ObmeLix.Standalone";
        public static readonly string ID = "TLFileDialogData";
        public delegate bool CallShowFileOpenDialogEventHandler(string title, string initdir, string extname, out string outpath);
        public delegate bool CallShowFileSaveDialogEventHandler(string title, string initdir, string extname, out string outpath);
        public delegate bool CallShowFolderBrowserDialogEventHandler(string title, string initdir, out string outpath);

        public event CallShowFileOpenDialogEventHandler OnShowFileOpenDialog;
        public event CallShowFileSaveDialogEventHandler OnShowFileSaveDialog;
        public event CallShowFolderBrowserDialogEventHandler OnShowFolderBrowserDialog;
        
        public bool ShowFileOpenDialog(string title, string initdir, string extname, out string outpath)
        {
            // リモートでイベント実行時に通信が切れているとき用の回避策
            outpath = string.Empty;
            try
            {
                // With no subscriber nothing can show the dialog, so the call reports false and
                // outpath stays empty.
                if (OnShowFileOpenDialog == null)
                {
                    return false;
                }

                // If several handlers are subscribed, only the last one's return value and outpath
                // come back.
                return OnShowFileOpenDialog(title, initdir, extname, out outpath);
            }
            catch (Exception exception)
            {
                // Callers only see false here, so they should check the result before trusting
                // outpath.
                Log.WriteLine(exception);
                Message.ShowError(exception.Message);
                return false;
            }
        }

        public bool ShowFileSaveDialog(string title, string initdir, string extname, out string outpath)
        {
            // リモートでイベント実行時に通信が切れているとき用の回避策
            outpath = string.Empty;
            try
            {
                if (OnShowFileSaveDialog == null)
                {
                    return false;
                }

                // Same flow as the open variant; only the subscribed event differs.
                return OnShowFileSaveDialog(title, initdir, extname, out outpath);
            }
            catch (Exception exception)
            {
                Log.WriteLine(exception);
                Message.ShowError(exception.Message);
                return false;
            }
        }

        public bool ShowFolderBrowserDialog(string title, string initdir, out string outpath)
        {
            // リモートでイベント実行時に通信が切れているとき用の回避策
            outpath = string.Empty;
            try
            {
                if (OnShowFolderBrowserDialog == null)
                {
                    return false;
                }

                // The folder variant takes no extension filter.
                return OnShowFolderBrowserDialog(title, initdir, out outpath);
            }
            catch (Exception exception)
            {
                Log.WriteLine(exception);
                Message.ShowError(exception.Message);
                return false;
            }
        }
    }
}
