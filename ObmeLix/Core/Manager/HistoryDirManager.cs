/*
 * Keeps a local history of file changes under chosen folders. HistoryDirManager reads and writes
 * its include and exclude lists in the history database. When it is built with eventwork, it
 * creates a HistoryEventManager. That worker takes the queued change events one at a time and
 * waits the configured time before each. It filters each event by change type and the history
 * settings. For each event it keeps, it writes a revision row, copies the file into the backup and
 * trims the oldest revisions.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;

using ObmeLix.Common;
using ObmeLix.Setting;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// The folders whose file changes are kept in the local history, stored in the history
    /// database.
    /// </summary>
    public class HistoryDirManager : FileDirManager
    {
        /// <param name="eventwork">true keeps the history of the changes that Watch sees</param>
        public HistoryDirManager(bool eventwork = false)
        {
            // Only an instance built with eventwork gets an event manager here; one built without
            // it only handles the folder lists.
            if (eventwork)
            {
                this.eventmgr = new HistoryEventManager(this);
            }
        }

        public override bool Watch(int InternalBufferSize)
        {
            // With history turned off, Watch returns true without calling the base, so the
            // disabled setting does not count as a failure.
            return !TLSetting.System.HistoryEnable || base.Watch(InternalBufferSize);
        }

        public override bool Load()
        {
            try
            {
                using (var db = new Database.History())
                {
                    // Load fails if the history tables cannot be made ready, before any list is
                    // read.
                    if (!db.CreateTable()) return false;
                    // The include result is held in ret so the exclude list is still read when the
                    // include read fails; Load returns true only when both reads succeed.
                    bool ret = db.GetManageFolders(ManageType.eInclude, out this.inclist);
                    return db.GetManageFolders(ManageType.eExclude, out this.exclist) && ret;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, and its message goes to Error.Message for the caller to
                // show; Load then returns false.
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        public override bool Save()
        {
            using (var db = new Database.History())
            {
                // Creates the tables if needed and writes both lists in one call; unlike Load,
                // this method does not catch exceptions.
                return db.CreateTable() && db.SetManageFolders(this.Includes, this.Excludes);
            }
        }
    }

    /// <summary>
    /// Keeps a revision of each changed file under the history folders: the row in the history
    /// database and a copy in HistoryBackupPath. A change within HistoryTimeSpan days of the last
    /// revision adds none, and the oldest revisions beyond HistoryMaxCount are removed.
    /// </summary>
    public class HistoryEventManager : FileEventManager
    {
        public HistoryEventManager(FileDirManager dirmgr) : base(dirmgr)
        { }

        /// <summary>
        /// Drains the queue until it is empty, so events queued while it runs are handled in the
        /// same run; each event has its own try, so one failure does not stop the rest.
        /// </summary>
        protected override void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            FileSystemEventArgs args;
            while (this.events.TryDequeue(out args))
            {
                try
                {
                    // 書き込みの完了を待つ
                    Utility.Sleep(TLSetting.System.HistoryWaitTime * 1000);

                    // The settings are read again for each event, so a change to them applies from
                    // the next queued event.
                    var system = TLSetting.System;
                    // Deletion is tested first. Otherwise the flags choose the setting in this
                    // order: Renamed, then Created, then the update setting for anything else. A
                    // Renamed event, for example, is recorded only when HistoryRenameEvent is on.
                    if (args.ChangeType.HasFlag(WatcherChangeTypes.Deleted))
                    {
                        if (system.HistoryDeleteEvent) Add(args.FullPath, WatcherChangeTypes.Deleted);
                    }
                    else if (args.ChangeType.HasFlag(WatcherChangeTypes.Renamed) ? system.HistoryRenameEvent
                        : args.ChangeType.HasFlag(WatcherChangeTypes.Created) ? system.HistoryCreateEvent : system.HistoryUpdateEvent)
                    {
                        Add(args.FullPath, args.ChangeType);
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// Records one change of one path: checks whether a revision is due, adds the row, copies
        /// the file and trims old revisions.
        /// </summary>
        private static void Add(string path, WatcherChangeTypes type)
        {
            var deleted = type.HasFlag(WatcherChangeTypes.Deleted);
            // A change to a path whose file is gone by now, such as a short-lived temporary file,
            // is dropped.
            if (!deleted && !PathIO.ExistsFile(path)) return;

            var history = new HistoryManager(typeof(Database.History));
            using (var db = new Database.History())
            {
                if (!db.CreateTable()) return;
                // When the file already has a history, the last revision decides whether this
                // change is recorded.
                if (history.Load(path))
                {
                    var last = history.LastRevision;
                    // A deletion is skipped when there is no revision or the last one is already a
                    // deletion. Any other change is skipped while the last live revision is
                    // younger than HistoryTimeSpan days: with a span of 1 and a last revision 0.5
                    // days old, nothing is added.
                    if (deleted ? last == null || last.Type.HasFlag(WatcherChangeTypes.Deleted)
                        : last != null && !last.Type.HasFlag(WatcherChangeTypes.Deleted) && (DateTime.Now - last.Date).TotalDays < TLSetting.System.HistoryTimeSpan)
                        return;
                }
                else if (deleted)
                {
                    // A deletion of a file that never had a history is not recorded.
                    return;
                }

                // Deleted files have no data, so their revision gets size 0.
                long size = deleted ? 0 : new FileInfo(path).Length;
                // AddMaster supplies the file's master ID, and AddRevision returns 0 when it
                // fails; in that case no backup is copied and nothing is trimmed.
                if (db.AddRevision(db.AddMaster(path), type, DateTime.Now, path, Environment.UserName, string.Empty, size) == 0) return;
            }

            // Reloads so that LastRevision is the row just added and its BackupPath is known.
            if (!history.Load(path)) return;
            if (!deleted) PathIO.CopyFile(path, history.LastRevision.BackupPath, null);

            // With HistoryMaxCount 10 and 12 revisions, over is 2 and the first two entries of
            // Items are removed; a maximum of 0 or less means no limit.
            int over = history.Items.Count - TLSetting.System.HistoryMaxCount;
            if (TLSetting.System.HistoryMaxCount > 0 && over > 0)
            {
                // Removal goes through MutexManager's revision Delete, which refuses the latest
                // revision and deletes each backup file it finds; a null worker means no progress
                // is reported.
                new MutexManager(null).Delete(history.Items.Take(over).ToArray(), null);
            }
        }
    }
}
