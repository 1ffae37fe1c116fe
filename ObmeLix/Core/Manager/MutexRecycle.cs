/*
 * Presents a root's deleted files as a read-only folder with no subfolders. It copies the root's
 * paths and user at construction, and GetFiles walks the database's file rows under ServerPath,
 * keeping those whose last revision has the Deleted type.
 */
using System.IO;
using System.Linq;


namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// The recycle bin of a root: the files under it whose last revision is a deletion. Restore
    /// and erasure take these items.
    /// </summary>
    public class MutexRecycle : MutexItem
    {
        public MutexRecycle(MutexRoot root)
        {
            this.root = root;
            this.Name = "ごみ箱";
            this.ServerPath = root.ServerPath;
            this.LocalPath = root.LocalPath;
            this.FTPPath = root.FTPPath;
            this.BackupPath = root.BackupPath;
            this.UserName = root.UserName;
        }

        public override int ID { get { return 0; } }

        public override bool IsRecycle { get { return true; } }

        public override bool IsFolder { get { return true; } }

        public override MutexItem[] GetFiles()
        {
            using (var db = new Database.Mutex())
            {
                // A file with no revisions counts as type 0 and is left out. The test is exact
                // equality with Deleted, not a flag check.
                return db.GetMasters(this.ServerPath)
                    .Where(row => System.Convert.ToInt32(db.GetRevisions(System.Convert.ToInt64(row[0])).LastOrDefault()?[2] ?? 0) == (int)WatcherChangeTypes.Deleted)
                    .Select(row => new MutexItem((string)row[1], false)).ToArray();
            }
        }

        public override MutexItem[] GetFolders()
        {
            return new MutexItem[0];
        }
    }
}
