/*
 * Download dialog without a comment box; Run passes only the items and the background worker to
 * the manager's Download.
 */
using System;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// 最新のファイルを共有フォルダーから作業フォルダーへダウンロードするダイアログ
    /// </summary>
    public class DownloadWindow : MutexCommandWindow
    {
        public DownloadWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
        }

        public DownloadWindow(Window parent, MutexItem[] items)
            : base(parent, items)
        {
        }

        public override string CommandTitle {
            get {
                return "ダウンロード";
            }
        }

        public override MutexCmdType CommandType {
            get {
                return MutexCmdType.eDownload;
            }
        }

        protected override bool Run(MutexItem[] items, string comment)
        {
            // The comment argument is ignored, since this command never shows the comment box.
            return mutexmgr.Download(items, bgworker);
        }
    }
}
