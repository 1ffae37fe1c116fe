/*
 * Helpers for WPF screens: they find the history window that owns a control, set the cursor, and
 * show file and folder dialogs tied to an owner window. They also read a file's overlay icon type
 * from an open database. The open and save dialogs share one setup routine. The folder dialog
 * comes from WinForms and gets its owner through a window handle wrapper.
 */
using System.Windows;
using System.Windows.Input;

using ObmeLix.UI.History;

namespace ObmeLix.Common
{
    /// <summary>
    /// ObmeLix の画面で使う共通処理（履歴ウィンドウの取得、カーソル、ファイル・フォルダーの選択ダイアログ）
    /// </summary>
    public static class UtilityEx
    {
        /// <summary>
        /// コントロールが属する履歴ウィンドウを取得します（フロートしたウィンドウは所有者をたどります）。
        /// </summary>
        public static HistoryWindow GetHistoryWindow(this DependencyObject uictrl)
        {
            // A Window is used as it is, and anything else is resolved to its containing window.
            // Walking the Owner links finds the HistoryWindow behind a floating child window, and
            // when there is none the result is null.
            var window = uictrl as Window ?? Window.GetWindow(uictrl);
            while (window != null && !(window is HistoryWindow))
                window = window.Owner;
            return window as HistoryWindow;
        }

        /// <summary>
        /// マウスカーソルを設定します。nullで元に戻します。
        /// </summary>
        public static void SetCursor(this DependencyObject uictrl, Cursor cursor = null)
        {
            Utility.SetCursor(uictrl, cursor);
        }

        /// <summary>
        /// ファイルを開くダイアログを表示します。
        /// </summary>
        /// <param name="ext">拡張子（先頭の.なし）</param>
        public static bool ShowFileOpenDialog(DependencyObject owner, string title, string initdir, string ext, out string path)
        {
            return ShowFileDialog(new Microsoft.Win32.OpenFileDialog(), owner, title, initdir, ext, out path);
        }

        /// <summary>
        /// 名前を付けて保存ダイアログを表示します。
        /// </summary>
        /// <param name="ext">拡張子（先頭の.なし）</param>
        public static bool ShowFileSaveDialog(DependencyObject owner, string title, string initdir, string ext, out string path)
        {
            return ShowFileDialog(new Microsoft.Win32.SaveFileDialog(), owner, title, initdir, ext, out path);
        }

        private static bool ShowFileDialog(Microsoft.Win32.FileDialog dialog, DependencyObject owner, string title, string initdir, string ext, out string path)
        {
            path = string.Empty;
            dialog.Title = title;
            dialog.InitialDirectory = initdir;
            dialog.DefaultExt = ext;
            if (!string.IsNullOrEmpty(ext))
                dialog.Filter = string.Format("*.{0}|*.{0}", ext);
            var window = owner == null ? null : Window.GetWindow(owner);
            // ShowDialog returns bool?, so a cancel (false) and null both count as nothing chosen,
            // and path stays empty.
            if (dialog.ShowDialog(window) != true)
                return false;
            path = dialog.FileName;
            return true;
        }

        /// <summary>
        /// フォルダーの選択ダイアログを表示します。
        /// </summary>
        public static bool ShowFolderBrowserDialog(DependencyObject owner, string title, string initdir, out string path)
        {
            path = string.Empty;
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = title;
                dialog.SelectedPath = initdir;
                // The WinForms dialog needs a WinForms owner, so the WPF window's handle is
                // wrapped.
                if (dialog.ShowDialog(new WPF32Window(Utility.GetWindowHandle(owner))) != System.Windows.Forms.DialogResult.OK)
                    return false;
                path = dialog.SelectedPath;
                return true;
            }
        }

        /// <summary>
        /// ファイルのオーバーレイアイコンの種類を取得します。状態は開いているデータベースから読みます。
        /// </summary>
        /// <param name="username">自分のチェックアウトとみなすユーザー</param>
        public static OverlayType GetOverlayType(Core.Database.Mutex mutex, string localpath, string serverpath, string username)
        {
            // The item is keyed by the server path and loaded from the given database before its
            // overlay type is worked out for username.
            var item = new Core.Manager.MutexItem(serverpath);
            item.Load(mutex);
            return item.GetOverlayType(username);
        }
    }
}
