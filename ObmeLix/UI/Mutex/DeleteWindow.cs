/*
 * Delete dialog, opened only from a window handle, with the comment box shown. OK first asks for
 * confirmation, and only a yes continues to the shared execute path, whose Run hands the items,
 * the comment and the background worker to the manager's Delete.
 */
using System;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// 管理ファイル・フォルダーを削除するダイアログ。削除したファイルはごみ箱に残ります。
    /// </summary>
    public class DeleteWindow : MutexCommandWindow
    {
        public DeleteWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
        }

        public override string CommandTitle {
            get {
                return "削除";
            }
        }

        public override MutexCmdType CommandType {
            get {
                return MutexCmdType.eDelete;
            }
        }

        protected override bool IsCommentCommand {
            get {
                return true;
            }
        }

        protected override void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // 削除は確認してから実行
            if (!Message.ShowQuestion(this, "選択アイテムを削除します。よろしいですか？", true)) {
                // Answering no returns before the base handler, so Execute is not called and
                // nothing is deleted.
                return;
            }

            base.ButtonOK_Click(sender, e);
        }

        protected override bool Run(MutexItem[] items, string comment)
        {
            // Unlike checkout and download, delete forwards the typed comment to the manager.
            return mutexmgr.Delete(items, comment, bgworker);
        }
    }
}
