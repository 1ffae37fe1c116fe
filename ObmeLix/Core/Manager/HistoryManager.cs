/*
 * Loads the revision list of one file from the database class given at construction, and searches
 * that list. Load opens one connection through OpenDB. It fills the master ID, status, backup root
 * and Items from that connection. Search and the revision commands rely on the ID that a
 * successful Load has set. ExistMaster checks whether a path is registered, without loading
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// The revisions of one file, from the database class given (Core.Database.History for the
    /// local history, Core.Database.Mutex for managed files).
    /// </summary>
    public class HistoryManager
    {
        public HistoryManager(Type dbclass)
        {
            this.DBClass = dbclass;
            this.Items = new List<Revision>();
            this.Path = string.Empty;
        }

        public Type DBClass { get; private set; }

        public long ID { get; private set; }

        public string Name { get { return PathIO.GetFileName(this.Path); } }

        public string Path { get; private set; }

        public MutexStatus Status { get; private set; }

        public List<Revision> Items { get; private set; }

        /// <summary>
        /// LastRevision is the last entry in the order GetRevisions returned them, or null when
        /// there are none.
        /// </summary>
        public Revision LastRevision { get { return this.Items.LastOrDefault(); } }

        /// <summary>履歴ファイルの保存先フォルダー</summary>
        internal string BackupRoot { get; private set; }

        internal Database.History OpenDB()
        {
            // DBClass must be Database.History or a class derived from it with a parameterless
            // constructor; otherwise the cast or the creation throws.
            return (Database.History)Activator.CreateInstance(this.DBClass);
        }

        public bool Load(string path)
        {
            try
            {
                // Path is set and Items cleared before the query, so a failed Load leaves an empty
                // list under the new path.
                this.Path = path;
                this.Items.Clear();
                using (var db = OpenDB())
                {
                    this.ID = db.GetMasterID(path);
                    // A master ID of 0 means the path is not registered. The message goes to
                    // Error.Message and Items stays empty.
                    if (this.ID == 0)
                    {
                        Error.Message = string.Format("{0} の履歴がありません。", path);
                        return false;
                    }
                    string username;
                    // Only the status is kept; the user name is not used here.
                    this.Status = db.GetMasterStatus(path, out username);
                    this.BackupRoot = db.GetBackupRoot(path);
                    // Each database row becomes a Revision owned by this manager.
                    this.Items.AddRange(db.GetRevisions(this.ID).Select(row => new Revision(this, row)));
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Revisions whose comment, user name or file text holds the text.
        /// </summary>
        public IEnumerable<Revision> Search(string text)
        {
            // An empty search returns a copy of every revision and does not query the database.
            if (string.IsNullOrEmpty(text)) return this.Items.ToList();
            using (var db = OpenDB())
            {
                // hits holds the IDs of revisions whose stored file text matches. Comment and user
                // name are matched here, ignoring case, and any one match keeps the revision.
                var hits = db.SearchFileText(this.ID, text);
                return this.Items.Where(rev => hits.Contains(rev.ID)
                    || rev.Comment.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    || rev.UserName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
        }

        /// <summary>
        /// Only checks whether the path has a master ID; no revisions are read.
        /// </summary>
        public static bool ExistMaster(Type dbclass, string path)
        {
            using (var db = (Database.History)Activator.CreateInstance(dbclass))
            {
                return db.GetMasterID(path) != 0;
            }
        }
    }
}
