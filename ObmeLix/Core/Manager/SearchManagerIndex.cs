using System;
using System.Collections.Generic;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// The own search index of the files under SearchDirManager's folders: each indexed file's row
    /// in the index MASTER with the last write time it was indexed at, its properties and its text.
    /// </summary>
    public class SearchManagerIndex
    {
        private Dictionary<string, long> cache = null;
        private readonly HashSet<string> remain = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The text that the last Create stored for its file.
        /// </summary>
        public static string IndexText { get; private set; } = string.Empty;

        /// <summary>
        /// True while files indexed before are not yet seen again by the running build.
        /// </summary>
        public bool HasRemain { get { lock (this.remain) return this.remain.Count > 0; } }

        /// <summary>
        /// ファイルのプロパティとテキストをインデックスに登録
        /// </summary>
        public static bool Create(string path)
        {
            IndexText = string.Empty;
            DateTime date;
            if (!PathIO.ExistsFile(path) || !PathIO.GetLastWriteTime(path, out date)) return false;

            var datas = Wrapper.Property.GetIndexDatas(path).ToList();
            IndexText = datas.Where(data => data.Key == Const.Properties.SearchContents).JoinString("\n", data => data.Value);
            using (var db = new Database.Search())
            {
                return db.CreateTable() && db.SetIndex(path, date.Ticks, datas, IndexText);
            }
        }

        /// <summary>
        /// 索引済みファイルを読み込み、ビルドで未確認のファイルとして保持
        /// </summary>
        public void LoadCache()
        {
            using (var db = new Database.Search())
            {
                if (!db.CreateTable()) return;
                this.cache = db.GetIndexDates();
            }
            lock (this.remain)
            {
                this.remain.Clear();
                this.remain.UnionWith(this.cache.Keys);
            }
        }

        /// <summary>
        /// Indexes the file unless it is unchanged since it was indexed.
        /// </summary>
        public void Insert(string path)
        {
            lock (this.remain) this.remain.Remove(path);
            Update(path, false);
        }

        /// <summary>
        /// force true indexes the file again even when its last write time is the indexed one.
        /// </summary>
        public void Update(string path, bool force)
        {
            DateTime date;
            long ticks;
            if (!PathIO.GetLastWriteTime(path, out date)) return;
            if (!force && this.cache != null && this.cache.TryGetValue(path, out ticks) && ticks == date.Ticks)
                return;
            if (Create(path) && this.cache != null)
                this.cache[path] = date.Ticks;
        }

        public void Delete(string path)
        {
            if (string.IsNullOrEmpty(path)) return;
            using (var db = new Database.Search())
            {
                db.DeleteIndex(path);
            }
            this.cache?.Remove(path);
        }
    }
}
