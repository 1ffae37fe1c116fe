using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// One revision of a file (a REVISION row). The last revision's data is the file itself
    /// (MasterPath); every older one is kept in the backup folder at BackupPath.
    /// </summary>
    public class Revision
    {
        private readonly long sourceid;
        private List<HistoryManager> branches = null;

        /// <param name="row">History.RevisionColumns の並び</param>
        internal Revision(HistoryManager owner, object[] row)
        {
            this.Owner = owner;
            this.ID = Convert.ToInt64(row[0]);
            this.Number = Convert.ToInt64(row[1]);
            this.Type = (WatcherChangeTypes)Convert.ToInt32(row[2]);
            this.Date = Convert.ToDateTime(row[3]);
            this.Path = row[4] as string ?? string.Empty;
            this.UserName = row[5] as string ?? string.Empty;
            this.Comment = row[6] as string ?? string.Empty;
            this.Size = row[7] == null ? 0 : Convert.ToInt64(row[7]);
            this.sourceid = row[8] == null ? 0 : Convert.ToInt64(row[8]);
        }

        /// <summary>
        /// The revision a restore is about to add: it brings back the source's data at the owner's
        /// path, with the source's date.
        /// </summary>
        internal Revision(HistoryManager owner, Revision source)
        {
            this.Owner = owner;
            this.Number = (owner.LastRevision?.Number ?? 0) + 1;
            this.Type = WatcherChangeTypes.Changed;
            this.Date = source.Date;
            this.Path = owner.Path;
            this.UserName = Environment.UserName;
            this.Comment = string.Empty;
            this.Size = source.Size;
            this.sourceid = source.ID;
        }

        public HistoryManager Owner { get; private set; }

        public long ID { get; private set; }

        public long Number { get; private set; }

        public string Name { get { return PathIO.GetFileName(this.Path); } }

        public string Path { get; private set; }

        public string Ext { get { return PathIO.GetFileExt(this.Path); } }

        public string MasterPath { get { return this.Owner.Path; } }

        public string BackupPath { get { return GetBackupPath(this.Owner.BackupRoot); } }

        public string DateName { get { return this.Date.ToString("yyyyMMdd_HHmmss"); } }

        public DateTime Date { get; private set; }

        public string UserName { get; private set; }

        public string Comment { get; private set; }

        public long Size { get; private set; }

        public WatcherChangeTypes Type { get; private set; }

        /// <summary>最新のリビジョンで、データが MasterPath にある</summary>
        public bool IsLastRevData
        {
            get { return this.Owner.LastRevision == this && !this.Type.HasFlag(WatcherChangeTypes.Deleted); }
        }

        public bool IsSelected { get; set; }

        public bool IsSelecting { get; set; }

        public Revision Before { get { return Neighbour(-1); } }

        public Revision Next { get { return Neighbour(1); } }

        /// <summary>復元したリビジョンの復元元</summary>
        public Revision Source { get { return this.Owner.Items.FirstOrDefault(rev => rev.ID == this.sourceid && rev.ID != 0); } }

        public List<HistoryManager> Branches
        {
            get
            {
                if (this.branches == null)
                {
                    using (var db = this.Owner.OpenDB())
                    {
                        this.branches = db.GetBranchPaths(this.ID).Select(path =>
                        {
                            var branch = new HistoryManager(this.Owner.DBClass);
                            branch.Load(path);
                            return branch;
                        }).ToList();
                    }
                }
                return this.branches;
            }
        }

        /// <summary>
        /// The revisions of the files this revision referenced when it was checked in.
        /// </summary>
        public IEnumerable<Revision> RefRevItems
        {
            get
            {
                using (var db = this.Owner.OpenDB())
                {
                    return db.GetReferences(this.ID).Select(row =>
                    {
                        var manager = new HistoryManager(this.Owner.DBClass);
                        if (!manager.Load((string)row[0])) return null;
                        long refrev = row[1] == null ? 0 : Convert.ToInt64(row[1]);
                        return manager.Items.FirstOrDefault(rev => rev.ID == refrev) ?? manager.LastRevision;
                    }).Where(rev => rev != null).ToList();
                }
            }
        }

        public bool EqualID(Revision other)
        {
            return other != null && this.ID == other.ID && PathIO.Equal(this.MasterPath, other.MasterPath);
        }

        /// <summary>
        /// The backup file under a backup folder: the file's path below its root (below the drive
        /// for local history) as a folder, holding one file a revision named by its number.
        /// </summary>
        public string GetBackupPath(string backuproot)
        {
            if (string.IsNullOrEmpty(backuproot)) return string.Empty;
            var root = MutexDirManager.FindRoot(this.Path);
            var relative = root != null ? root.GetRelativePath(this.Path) : this.Path.Replace(":", string.Empty).Trim('\\', '/');
            var file = this.Number + this.Ext;
            if (FTPIO.IsFTPPath(backuproot))
                return FTPIO.CombinePath(FTPIO.CombinePath(backuproot, relative.Replace('\\', '/')), file);
            return PathIO.CombinePath(PathIO.CombinePath(backuproot, relative), file);
        }

        public void InitSearchResult()
        {
            this.IsSelected = false;
            this.IsSelecting = false;
        }

        /// <summary>
        /// Makes this revision's data the file's latest again, as a new revision.
        /// </summary>
        public Revision Restore()
        {
            return new MutexManager(null).Restore(this, string.Empty, null);
        }

        public bool Delete()
        {
            return new MutexManager(null).Delete(new Revision[] { this }, null);
        }

        private Revision Neighbour(int offset)
        {
            int index = this.Owner.Items.IndexOf(this);
            return index < 0 || index + offset < 0 || index + offset >= this.Owner.Items.Count ? null : this.Owner.Items[index + offset];
        }
    }
}
