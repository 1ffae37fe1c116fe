/*
 * Check-in dialog that shows the comment box. Run hands the items, the typed comment and the
 * background worker to the manager's Checkin, and FileCloseEvent stores its callback in the base
 * class's PreFileTransferEvent.
 */
using System;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// 作業フォルダーのファイルをコメント付きで共有フォルダーへチェックインするダイアログ
    /// </summary>
    public class CheckinWindow : MutexCommandWindow
    {
        public CheckinWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
        }

        public CheckinWindow(Window parent, MutexItem[] items)
            : base(parent, items)
        {
        }

        public override string CommandTitle {
            get {
                return "チェックイン";
            }
        }

        public override MutexCmdType CommandType {
            get {
                return MutexCmdType.eCheckin;
            }
        }

        /// <summary>
        /// Read by the base constructor before this class's constructor runs, so it must stay a
        /// constant rather than depend on fields of this class.
        /// </summary>
        protected override bool IsCommentCommand {
            get {
                return true;
            }
        }

        /// <summary>
        /// 各ファイルのアップロード前に呼ばれ、開いているファイルを閉じます。
        /// </summary>
        public Action<MutexItem> FileCloseEvent { set { PreFileTransferEvent = value; } }

        /// <summary>
        /// The comment comes from the view model's Comment, which is bound to the comment box.
        /// </summary>
        protected override bool Run(MutexItem[] items, string comment)
        {
            return mutexmgr.Checkin(items, comment, bgworker);
        }
    }
}
