using System;
using System.Collections.Generic;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// The own search index of the files under SearchDirManager's folders: each indexed file's row
    /// in the index MASTER with the last write time it was indexed at.
    /// </summary>
    public class SearchManagerIndex
    {
        private Dictionary<string, long> cache = null;
        private readonly HashSet<string> remain = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// True while files indexed before are not yet seen again by the running build.
        /// </summary>
        public bool HasRemain { get { lock (this.remain) return this.remain.Count > 0; } }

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
            DateTime date;
            long ticks;
            if (this.cache != null && PathIO.GetLastWriteTime(path, out date) && this.cache.TryGetValue(path, out ticks) && ticks == date.Ticks)
                return;
            Update(path, true);
        }

        public void Update(string path, bool flag)
        {
            DateTime date;
            if (!PathIO.GetLastWriteTime(path, out date)) return;
            using (var db = new Database.Search())
            {
                if (db.SetIndexDate(path, date.Ticks) && this.cache != null)
                    this.cache[path] = date.Ticks;
            }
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
