/*
 * Checkout dialog without a comment box; Run passes only the items and the background worker to
 * the manager's Checkout.
 */
using System;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// ファイルをチェックアウトして作業フォルダーへダウンロードするダイアログ
    /// </summary>
    public class CheckoutWindow : MutexCommandWindow
    {
        public CheckoutWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
        }

        public CheckoutWindow(Window parent, MutexItem[] items)
            : base(parent, items)
        {
        }

        public override string CommandTitle {
            get {
                return "チェックアウト";
            }
        }

        public override MutexCmdType CommandType {
            get {
                return MutexCmdType.eCheckout;
            }
        }

        protected override bool Run(MutexItem[] items, string comment)
        {
            // The comment argument is not forwarded, since IsCommentCommand keeps its false
            // default and no box is shown.
            return mutexmgr.Checkout(items, bgworker);
        }
    }
}
