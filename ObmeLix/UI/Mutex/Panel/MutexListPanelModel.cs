/*
 * The list panel's view model and its row type. The model only stores the current folder, the
 * folder a search started from, and the rows, and it notifies only when Items is replaced. Each
 * row caches its display strings in Load. Load runs at construction and again on Refresh, which
 * first refreshes the item and then signals that all properties changed.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex.Panel
{
    /// <summary>
    /// ファイルリストのビューモデル
    /// </summary>
    public class MutexListPanelModel : ViewModelBase
    {
        /// <summary>
        /// Starts empty so that bindings have a collection before the first folder is loaded.
        /// </summary>
        private ObservableCollection<MutexListItem> items = new ObservableCollection<MutexListItem>();

        /// <summary>
        /// 表示中のフォルダー（検索結果、ごみ箱）
        /// </summary>
        public MutexItem Current { get; set; }

        /// <summary>
        /// 検索を始めたフォルダー
        /// </summary>
        public MutexItem Backward { get; set; }

        /// <summary>
        /// リストの項目
        /// </summary>
        public ObservableCollection<MutexListItem> Items
        {
            get { return this.items; }
            set
            {
                this.items = value;
                RaisePropertyChanged("Items");
            }
        }
    }

    /// <summary>
    /// Row of the file list. The values are read from the item when the row is made and again on
    /// Refresh, so sorting reads no file or database.
    /// </summary>
    public class MutexListItem : ViewModelBase
    {
        public MutexListItem(MutexItem item)
        {
            this.Item = item;
            this.Load();
        }

        public MutexItem Item { get; private set; }

        public string Name { get { return this.Item.Name; } }

        public string Status { get; private set; }

        public string DateModified { get; private set; }

        public string Size { get; private set; }

        /// <summary>
        /// チェックアウトしているユーザー
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// 最新リビジョンのコメント
        /// </summary>
        public string Comment { get; private set; }

        public string FolderPath { get { return PathIO.GetParentPath(this.Item.ServerPath); } }

        /// <summary>
        /// 状態を読み直す
        /// </summary>
        public void Refresh()
        {
            this.Item.Refresh();
            this.Load();
            // An empty property name tells WPF bindings that every property changed, so one call
            // updates all the cells of the row.
            RaisePropertyChanged(string.Empty);
        }

        private void Load()
        {
            // Everything is cleared first, so a folder row shows only Name and FolderPath.
            this.Status = this.DateModified = this.Size = this.UserName = this.Comment = string.Empty;
            if (this.Item.IsFolder) return;

            // A file not on the share yet shows its work-folder copy.
            var server = this.Item.Exists(true);
            DateTime date;
            // The date stays empty when the item reports no modification time.
            if (this.Item.GetLastModified(server, out date))
                this.DateModified = date.ToString();
            // For an integral size this rounds up to whole KB: 0 gives 0 KB, 1 and 1024 give 1 KB,
            // and 1025 gives 2 KB.
            this.Size = string.Format("{0} KB", (this.Item.GetSize(server) + 1023) / 1024);

            Revision last = null;
            // Only items with a nonzero ID read their history; otherwise Comment stays empty and
            // the deleted status cannot apply.
            if (this.Item.ID != 0)
            {
                // A new HistoryManager is made per row, so building a list of N files loads
                // history N times.
                var history = new HistoryManager(typeof(Core.Database.Mutex));
                if (history.Load(this.Item.ServerPath))
                    last = history.LastRevision;
            }
            this.Comment = last?.Comment ?? string.Empty;

            // The order sets priority: a deletion in history beats everything else. A file missing
            // from the share shows 未チェックイン only when its work-folder copy exists, and a read-only
            // file checked out by this user still shows 読み取り専用.
            if (last?.Type == WatcherChangeTypes.Deleted)
                this.Status = "削除済み";
            else if (!server)
                this.Status = this.Item.Exists(false) ? "未チェックイン" : string.Empty;
            else if (this.Item.IsReadonly())
                this.Status = "読み取り専用";
            else if (this.Item.IsCheckoutMySelf)
                this.Status = "チェックアウト中";
            else if (this.Item.IsCheckout(null))
                this.Status = "他のユーザーがチェックアウト中";

            // Read for every file, whatever status branch was taken above.
            this.UserName = this.Item.GetCheckoutUserName();
        }
    }
}
