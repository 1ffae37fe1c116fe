/*
 * Cancel-checkout dialog whose Run hands the items, the force flag and the shared background
 * worker to the manager's CancelCheckout.
 */
using System;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// チェックアウトを取り消すダイアログ
    /// </summary>
    public class CancelWindow : MutexCommandWindow
    {
        // 他のユーザーのチェックアウトも取り消すか
        private bool force = false;

        /// <summary>
        /// This constructor takes no force argument, so dialogs opened from a window handle always
        /// cancel without force.
        /// </summary>
        public CancelWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
        }

        public CancelWindow(Window parent, MutexItem[] items, bool force)
            : base(parent, items)
        {
            this.force = force;
        }

        public override string CommandTitle {
            get {
                return "チェックアウトの取り消し";
            }
        }

        public override MutexCmdType CommandType {
            get {
                return MutexCmdType.eCancelCheckout;
            }
        }

        protected override bool Run(MutexItem[] items, string comment)
        {
            // The comment is not passed on, and without an IsCommentCommand override the comment
            // box stays hidden.
            return mutexmgr.CancelCheckout(items, force, bgworker);
        }
    }
}
