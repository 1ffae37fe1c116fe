/*
 * One row of a command dialog's list. It wraps an item and its group, and at construction it picks
 * the background once by asking whether the item allows the dialog's command, so later state
 * changes do not recolor the row. ToString gives the shared-folder path.
 */
using System.Windows.Media;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// コマンドウィンドウの一覧の行
    /// </summary>
    public class MutexCommandListItem
    {
        public MutexCommandListItem(MutexItem item, MutexCmdType type, MutexItemGroupType group)
        {
            this.Item = item;
            this.GroupType = group;
            // コマンドを実行できないアイテムは灰色で表示
            this.Background = IsEnableCommand(item, type) ? Brushes.Transparent : Brushes.LightGray;
        }

        public MutexItem Item { get; private set; }

        public MutexItemGroupType GroupType { get; private set; }

        public bool IsFolder {
            get {
                return Item.IsFolder;
            }
        }

        public Brush Background { get; private set; }

        /// <summary>
        /// 一覧には共有フォルダーのパスを表示
        /// </summary>
        public override string ToString()
        {
            return Item.ServerPath;
        }

        /// <summary>
        /// Restore is allowed only when the item is missing from the shared folder, and every type
        /// not listed here needs the item to exist there. For example, restore on a file still on
        /// the share gives false, so the row is LightGray.
        /// </summary>
        static bool IsEnableCommand(MutexItem item, MutexCmdType type)
        {
            switch (type) {
                case MutexCmdType.eDownload:
                    return item.IsEnableDownloadCommand;
                case MutexCmdType.eCheckout:
                    return item.IsEnableCheckoutCommand;
                case MutexCmdType.eCheckin:
                    return item.IsEnableCheckinCommand;
                case MutexCmdType.eCancelCheckout:
                    return item.IsEnableCancelCheckoutCommand;
                case MutexCmdType.eRestore:
                    return !item.Exists(true);
                default:
                    return item.Exists(true);
            }
        }
    }
}
