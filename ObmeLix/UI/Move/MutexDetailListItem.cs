/*
 * One row of the move/rename wizard. It pairs a source MutexItem with the file name the user types
 * and, after checking, the destination item. NewName starts as the current name. SetDest checks
 * the name and the target folder and fills DestItem only on success, and WizardDestPage then
 * collects these into the window's move map.
 */
using System.IO;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// ウィザードの一覧の行（移動元と移動先）
    /// </summary>
    public class MutexDetailListItem
    {
        public MutexDetailListItem(MutexItem item)
        {
            this.Item = item;
            this.NewName = item.Name;
        }

        public MutexItem Item { get; private set; }

        public string ItemName
        {
            get { return Item.Name; }
        }

        public string FolderPath
        {
            get { return PathIO.GetParentPath(Item.LocalPath); }
        }

        /// <summary>
        /// 新しいファイル名
        /// </summary>
        public string NewName { get; set; }

        /// <summary>
        /// 移動先（SetDest で決まる）
        /// </summary>
        public MutexItem DestItem { get; private set; }

        public string DestPath
        {
            get { return DestItem?.LocalPath; }
        }

        /// <summary>
        /// 移動先フォルダーと新しいファイル名から移動先を決めて、移動できるか確認
        /// </summary>
        /// <param name="folder">移動先フォルダー（名前の変更では移動元のフォルダー）</param>
        /// <param name="message">移動できない理由</param>
        public bool SetDest(string folder, out string message)
        {
            message = string.Empty;
            // DestItem is cleared first so a failed check never leaves the destination from an
            // earlier successful call.
            DestItem = null;
            // Rejects null, blank and names that contain characters invalid in a file name, such
            // as a path separator, so NewName cannot point the file into another folder.
            if (string.IsNullOrWhiteSpace(NewName) || NewName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                message = string.Format("{0} の新しいファイル名が正しくありません。", ItemName);
                return false;
            }
            var dest = new MutexItem(PathIO.CombinePath(folder, NewName), false);
            if (!dest.IsValid)
            {
                message = string.Format("{0} は管理フォルダーではありません。", folder);
                return false;
            }
            // Comparing against the source's server path catches a rename to the same name in the
            // same folder.
            if (dest.EqualPath(Item.ServerPath))
            {
                message = string.Format("{0} の移動先が移動元と同じです。", ItemName);
                return false;
            }
            // Exists is called with both argument values, and a hit on either one refuses the
            // destination.
            if (dest.Exists(true) || dest.Exists(false))
            {
                message = string.Format("{0} は既に存在します。", dest.LocalPath);
                return false;
            }
            DestItem = dest;
            return true;
        }
    }
}
