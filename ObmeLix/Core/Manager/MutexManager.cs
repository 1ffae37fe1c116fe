/*
 * Runs the file-management commands and the revision commands. A file command expands folders into
 * their files with GetAllFiles and passes the list to Run with a step for one item. Run opens one
 * Mutex connection for the whole list, reports progress and raises the pre-transfer and
 * post-transfer events. It refreshes each item's cached state and records each success in
 * processfiles. Failures are reported from Error.Message, which Fail sets. The revision commands
 * loop over their revisions themselves and open the database of each revision's owner.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// Runs the file-management commands on managed items: download, check out, check in, cancel,
    /// delete, restore and erasure through the recycle bin, read-only, move and rename, and the
    /// revision download, restore and delete. Files move through FileManager, or FtpFileManager
    /// for FTP roots. Progress goes to the worker as the command windows read it: a log line with
    /// the total progress in tenths of a percent.
    /// </summary>
    public class MutexManager
    {
        /// <summary>
        /// Work-folder paths of the items handled; nothing here clears the list, so it grows over
        /// every command run on the same instance.
        /// </summary>
        private readonly List<string> processfiles = new List<string>();

        /// <param name="owner">The window the command runs for; the progress goes through the worker.</param>
        public MutexManager(object owner)
        {
        }

        /// <summary>各ファイルの転送前に呼ばれる</summary>
        public Action<MutexItem> PreFileTransferEvent { get; set; }

        /// <summary>各ファイルの転送後に呼ばれる</summary>
        public Action<MutexItem> PostFileTransferEvent { get; set; }

        /// <summary>処理できたファイル（作業フォルダーのパス）</summary>
        public IEnumerable<string> ProcessFiles { get { return this.processfiles; } }

        #region 管理ファイル

        public bool Download(MutexItem[] items, BackgroundWorker bgworker, int start = 0, int end = 100)
        {
            // GetAllFiles is lazy; Run reads it into a list once.
            return Run(GetAllFiles(items), bgworker, start, end, "ダウンロード", (db, item) =>
            {
                // Files the user has checked out keep the user's changes.
                if (item.IsCheckoutMySelf && item.Exists(false)) return true;
                // ExistsServer puts the missing-file message in Error.Message.
                if (!ExistsServer(item)) return false;
                var fm = GetFileManager(item);
                // CreateDirectory with false makes the folder for the work copy before a download;
                // the uploads and moves on the share pass true.
                if (!fm.CreateDirectory(item, false) || !fm.DownloadFile(bgworker, item)) return false;
                // Every mutex plug-in is told about the download once the file is in place.
                AddinManager.Mutexes.ForEach(addin => addin.OnDownload(item.ServerPath, item.LocalPath));
                return true;
            });
        }

        public bool Checkout(MutexItem[] items, BackgroundWorker bgworker, int start = 0, int end = 100)
        {
            return Run(GetAllFiles(items), bgworker, start, end, "チェックアウト", (db, item) =>
            {
                // Files the user has checked out keep the user's changes.
                if (item.IsCheckoutMySelf && item.Exists(false)) return true;
                if (!ExistsServer(item)) return false;
                if (item.IsReadonly()) return Fail("{0} は読み取り専用に設定されています。", item.ServerPath);
                if (item.IsCheckout(null) && !item.IsCheckoutMySelf) return Fail("{0} は {1} がチェックアウトしています。", item.ServerPath, item.GetCheckoutUserName());

                // AddMaster gives the master ID for the path, registering it if needed; 0 means
                // failure.
                long id = db.AddMaster(item.ServerPath);
                // The checkout is recorded before the download, so the file is already marked as
                // taken while it is copied.
                if (id == 0 || !db.SetMasterStatus(id, MutexStatus.eCheckout, Environment.UserName)) return false;
                var fm = GetFileManager(item);
                if (!fm.CreateDirectory(item, false) || !fm.DownloadFile(bgworker, item))
                {
                    // If the download fails, the checkout is undone so the file is not left marked
                    // with no work copy.
                    db.SetMasterStatus(id, MutexStatus.eNone, null);
                    return false;
                }
                // The work copy is made writable, since the user will edit it.
                PathIO.SetReadonlyFileAttribute(item.LocalPath, false);
                AddinManager.Mutexes.ForEach(addin => addin.OnCheckout(item.ServerPath, item.LocalPath));
                return true;
            });
        }

        /// <summary>
        /// Uploads the work file as the new latest revision. The server file it replaces is moved
        /// to the backup first and moved back if the upload cannot be put in place. A file not yet
        /// on the share is added.
        /// </summary>
        /// <remarks>Of the files below a selected folder, only those the user has checked out and those
        /// not yet on the share are checked in; a file selected by itself reports its error.</remarks>
        public bool Checkin(MutexItem[] items, string comment, BackgroundWorker bgworker, int start = 0, int end = 100)
        {
            return Run(GetAllFiles(items, file => file.IsCheckoutMySelf || !file.Exists(true)), bgworker, start, end, "チェックイン", (db, item) =>
            {
                if (!item.Exists(false)) return Fail("{0} が存在しません。", item.LocalPath);
                // Whether the file is on the share decides between adding a new file and replacing
                // a checked-out one.
                bool onserver = item.Exists(true);
                if (onserver && !item.IsCheckoutMySelf) return Fail("{0} はチェックアウトされていません。", item.ServerPath);

                var history = LoadHistory(db, item, onserver);
                if (history == null) return false;
                var lastrev = history.LastRevision;
                // A backup is only made for a live latest revision on the share. A new file has no
                // revision, because LoadHistory adds none when onserver is false, so it gets no
                // backup and a Created revision.
                bool backup = lastrev != null && !lastrev.Type.HasFlag(WatcherChangeTypes.Deleted) && onserver;

                var fm = GetFileManager(item);
                // The upload goes to a temporary name first, so the share file stays untouched
                // until the swap.
                if (!fm.CreateDirectory(item, true) || !fm.UploadTempFile(bgworker, item, Const.TEMP_FILEEXT)) return false;
                // If the old file cannot be backed up, the temporary upload is removed and the
                // share keeps the old file.
                if (backup && !fm.BackupRevFile(bgworker, item, lastrev))
                {
                    fm.DeleteTempFile(item, Const.TEMP_FILEEXT);
                    return false;
                }
                // If the swap fails, the backed-up file is moved back and the temporary upload
                // removed.
                if (!fm.RenameTempFile(item, Const.TEMP_FILEEXT))
                {
                    if (backup) fm.RollbackRevFile(bgworker, item, lastrev);
                    fm.DeleteTempFile(item, Const.TEMP_FILEEXT);
                    return false;
                }
                fm.SetReadonlyServerFile(item);

                // A replaced file gets a Changed revision, a new one a Created revision.
                long revid = db.AddRevision(history.ID, backup ? WatcherChangeTypes.Changed : WatcherChangeTypes.Created,
                    DateTime.Now, item.ServerPath, Environment.UserName, comment, item.GetSize(false));
                if (revid == 0) return false;
                // Each file the work copy references is linked to the new revision. A reference
                // with no history is skipped, and one with no revision is linked with revision ID
                // 0.
                foreach (var reference in item.GetReferenceItems(false))
                {
                    var refhistory = new HistoryManager(typeof(Database.Mutex));
                    if (refhistory.Load(reference.ServerPath))
                        db.AddReference(history.ID, revid, refhistory.ID, refhistory.LastRevision?.ID ?? 0);
                }
                // Only the checkout flag is cleared, and other flags such as read-only stay. The
                // status comes from when the history was loaded.
                db.SetMasterStatus(history.ID, history.Status & ~MutexStatus.eCheckout, null);
                AddinManager.Mutexes.ForEach(addin => addin.OnUpload(item.ServerPath, item.LocalPath));
                AddinManager.Mutexes.ForEach(addin => addin.OnCheckin(item.ServerPath, item.LocalPath));
                return true;
            });
        }

        /// <param name="force">他のユーザーのチェックアウトも取り消す</param>
        public bool CancelCheckout(MutexItem[] items, bool force, BackgroundWorker bgworker, int start = 0, int end = 100)
        {
            // Only checked-out files reach the step; the others are skipped without a message.
            return Run(GetAllFiles(items).Where(item => item.IsCheckout(null)), bgworker, start, end, "チェックアウトの取り消し", (db, item) =>
            {
                bool myself = item.IsCheckoutMySelf;
                if (!myself && !force) return Fail("{0} は {1} がチェックアウトしています。", item.ServerPath, item.GetCheckoutUserName());
                string username;
                // The status is read again from the database, so the flags written are the current
                // ones.
                var status = db.GetMasterStatus(item.ServerPath, out username);
                // The checkout flag is cleared and the other flags are kept.
                if (!db.SetMasterStatus(item.ID, status & ~MutexStatus.eCheckout, null)) return false;
                // The user's own work file goes back to the share's version.
                if (myself && item.Exists(true))
                {
                    var fm = GetFileManager(item);
                    // The work copy is overwritten with the share's version.
                    if (!fm.DownloadFile(bgworker, item)) return false;
                }
                AddinManager.Mutexes.ForEach(addin => addin.OnCancelCheckout(item.ServerPath, item.LocalPath));
                return true;
            });
        }

        /// <summary>
        /// Moves the files into the backup as a deleted revision, so they stay in the recycle bin;
        /// folders are removed from the share and the work folder afterwards, each only when every
        /// file below it was deleted.
        /// </summary>
        public bool Delete(MutexItem[] items, string comment, BackgroundWorker bgworker, int start = 0, int end = 100)
        {
            // The list is kept so the folder pass below sees the same files.
            var files = GetAllFiles(items).ToList();
            bool ret = Run(files, bgworker, start, end, "削除", (db, item) =>
            {
                if (!ExistsServer(item)) return false;
                if (item.IsReadonly()) return Fail("{0} は読み取り専用に設定されています。", item.ServerPath);
                if (item.IsCheckout(null) && !item.IsCheckoutMySelf) return Fail("{0} は {1} がチェックアウトしています。", item.ServerPath, item.GetCheckoutUserName());

                var history = LoadHistory(db, item, true);
                if (history == null) return false;
                var fm = GetFileManager(item);
                // The share file is moved into the backup under the latest revision. LoadHistory
                // may just have added that revision for a file with no history.
                if (!fm.BackupRevFile(bgworker, item, history.LastRevision)) return false;
                if (db.AddRevision(history.ID, WatcherChangeTypes.Deleted, DateTime.Now, item.ServerPath, Environment.UserName, comment, 0) == 0) return false;
                // A deleted file is neither checked out nor read-only any more.
                db.SetMasterStatus(history.ID, MutexStatus.eNone, null);
                PathIO.DeleteFile(item.LocalPath, false);
                AddinManager.Mutexes.ForEach(addin => addin.OnDelete(item.ServerPath, item.LocalPath));
                return true;
            });
            // Deepest folders come first (longer share path), so subfolders go before their
            // parents; roots are never removed.
            foreach (var folder in items.Where(item => item.IsFolder && !(item is MutexRoot)).OrderByDescending(item => item.ServerPath.Length))
            {
                // A folder stays when any file below it is not in processfiles. processfiles is
                // matched by work-folder path.
                if (files.Any(file => PathIO.IsSubFolder(folder.ServerPath, file.ServerPath) && !this.processfiles.Contains(file.LocalPath))) continue;
                // Each folder's result is combined into ret, so one failure makes the command fail
                // while the other folders are still tried.
                ret = GetFileManager(folder).DeleteDirectory(folder) && ret;
            }
            return ret;
        }

        /// <summary>
        /// ごみ箱のファイルを、削除前のリビジョンで元に戻す
        /// </summary>
        public bool Restore(MutexItem[] items, string comment, BackgroundWorker bgworker)
        {
            // The selected items are used as they are, without expanding folders.
            return Run(items, bgworker, 0, 100, "復元", (db, item) =>
            {
                var history = new HistoryManager(typeof(Database.Mutex));
                if (!history.Load(item.ServerPath)) return false;
                var source = history.LastRevision?.Before;
                // The file must have a last revision that is a deletion and that has a revision
                // before it; otherwise there is nothing to restore.
                if (source == null || !history.LastRevision.Type.HasFlag(WatcherChangeTypes.Deleted)) return Fail("{0} は削除されていません。", item.ServerPath);
                return RestoreRevision(db, item, history, source, comment, bgworker) != null;
            });
        }

        /// <summary>
        /// ごみ箱のファイルを、履歴ごと完全に削除
        /// </summary>
        public bool Erasure(MutexItem[] items, BackgroundWorker bgworker)
        {
            return Run(items, bgworker, 0, 100, "完全に削除", (db, item) =>
            {
                var history = new HistoryManager(typeof(Database.Mutex));
                if (!history.Load(item.ServerPath)) return false;
                var fm = GetFileManager(item);
                bool ret = true;
                // The latest revision's data is skipped, as are revisions with no backup file.
                foreach (var rev in history.Items.Where(rev => !rev.IsLastRevData && fm.ExistRevFile(item, rev)))
                {
                    ret = fm.DeleteRevFile(item, rev) && ret;
                }
                // The master is deleted even when a backup file could not be, and the result
                // reports both.
                return db.DeleteMaster(history.ID) && ret;
            });
        }

        public bool Readonly(MutexItem[] items, bool isreadonly, BackgroundWorker bgworker)
        {
            return Run(GetAllFiles(items), bgworker, 0, 100, isreadonly ? "読み取り専用に設定" : "読み取り専用を解除", (db, item) =>
            {
                if (!ExistsServer(item)) return false;
                long id = db.AddMaster(item.ServerPath);
                string username;
                var status = db.GetMasterStatus(item.ServerPath, out username);
                // Only the read-only flag changes; the other flags are kept.
                status = isreadonly ? status | MutexStatus.eReadonly : status & ~MutexStatus.eReadonly;
                // The stored user name is written back, or null when there is none, so a current
                // checkout keeps its user.
                return id != 0 && db.SetMasterStatus(id, status, string.IsNullOrEmpty(username) ? null : username);
            });
        }

        /// <summary>
        /// Moves or renames each file on the share and in the work folder. The old path's history
        /// ends with a Renamed revision, which branches to the first revision at the new path.
        /// </summary>
        /// <param name="items">移動元と移動先</param>
        /// <param name="command">「移動」または「名前の変更」（リビジョンのコメント）</param>
        public bool Move(IDictionary<MutexItem, MutexItem> items, string command, BackgroundWorker bgworker, int start = 0, int end = 100)
        {
            // Each source is paired with its destination through the dictionary.
            return Run(items.Keys, bgworker, start, end, command, (db, item) =>
            {
                var dest = items[item];
                if (!ExistsServer(item)) return false;
                // Any checkout blocks a move, including the user's own.
                if (item.IsCheckout(null)) return Fail("{0} は {1} がチェックアウトしています。", item.ServerPath, item.GetCheckoutUserName());
                if (dest.Exists(true)) return Fail("{0} は既に存在します。", dest.ServerPath);

                var history = LoadHistory(db, item, true);
                if (history == null) return false;
                var fm = GetFileManager(item);
                // The same parent folder means a rename. \\s\a\x.txt to \\s\a\y.txt is renamed,
                // while \\s\a\x.txt to \\s\b\x.txt is moved.
                bool rename = PathIO.Equal(PathIO.GetParentPath(item.ServerPath), PathIO.GetParentPath(dest.ServerPath));
                if (!fm.CreateDirectory(dest, true) || !(rename ? fm.RenameFile(bgworker, item, dest) : fm.MoveFile(bgworker, item, dest))) return false;
                // The work copy is moved only if it exists.
                if (item.Exists(false) && (!fm.CreateDirectory(dest, false) || !PathIO.MoveFile(item.LocalPath, dest.LocalPath, bgworker))) return false;

                // The old path ends with a Renamed revision, and a branch links it to the new
                // path's master. The new path then starts with a Created revision that has the
                // moved file's size.
                long revid = db.AddRevision(history.ID, WatcherChangeTypes.Renamed, DateTime.Now, item.ServerPath, Environment.UserName, command, 0);
                long destid = db.AddMaster(dest.ServerPath);
                return revid != 0 && destid != 0 && db.AddBranch(history.ID, revid, destid)
                    && db.AddRevision(destid, WatcherChangeTypes.Created, DateTime.Now, dest.ServerPath, Environment.UserName, command, dest.GetSize(true)) != 0;
            });
        }

        /// <summary>
        /// Rewrites the references to the moved files in the work file of each item, through the
        /// plug-ins that replace references. The items must be checked out by the user.
        /// </summary>
        public bool ReplaceReferences(MutexItem[] items, IDictionary<MutexItem, MutexItem> moves, BackgroundWorker bgworker, int start = 0, int end = 100)
        {
            // The plug-ins get the moves as pairs of work-folder paths.
            var pairs = moves.Select(pair => new StringPair(pair.Key.LocalPath, pair.Value.LocalPath)).ToList();
            return Run(items, bgworker, start, end, "参照の置換", (db, item) =>
            {
                if (!item.IsCheckoutMySelf) return Fail("{0} はチェックアウトされていません。", item.ServerPath);
                string errorref;
                // Only replace plug-ins enabled for this file run; the first one that fails stops
                // the item and names the reference.
                foreach (var addin in AddinManager.Searches.OfType<Addin.TLLibReplace>().Where(addin => addin.IsEnable(item.LocalPath)))
                {
                    if (!addin.ReplaceReferencePath(item.LocalPath, pairs, false, out errorref)) return Fail("{0} の参照 {1} を置換できません。", item.LocalPath, errorref);
                }
                return true;
            });
        }

        #endregion

        #region 履歴ファイル

        /// <summary>
        /// リビジョンのデータを保存フォルダーにダウンロード
        /// </summary>
        public bool Download(Revision[] items, string savefolder, BackgroundWorker bgworker)
        {
            bool ret = true;
            for (int index = 0; index < items.Length; index++)
            {
                // Cancelling stops before the next revision and returns false; files already saved
                // stay.
                if (bgworker?.CancellationPending == true) return false;
                var rev = items[index];
                // With 4 revisions, index 1 reports 25 percent, sent as 250.
                Report(bgworker, 100 * index / items.Length, "ダウンロード: " + rev.Path);
                // The revision's file manager is chosen from the item of its master path, so FTP
                // roots use FTP.
                var item = new MutexItem(rev.MasterPath, false);
                var path = PathIO.CombinePath(savefolder, rev.Name);
                // processfiles records the saved copy's path, not a work-folder path.
                if (GetFileManager(item).DownloadRevFile(bgworker, item, rev, path))
                    this.processfiles.Add(path);
                else
                    ret = Failed(bgworker, rev.Path);
            }
            return ret;
        }

        /// <summary>
        /// Deletes older revisions with their backup files; the latest revision is the file itself
        /// and stays.
        /// </summary>
        public bool Delete(Revision[] items, BackgroundWorker bgworker)
        {
            bool ret = true;
            for (int index = 0; index < items.Length; index++)
            {
                if (bgworker?.CancellationPending == true) return false;
                var rev = items[index];
                Report(bgworker, 100 * index / items.Length, "削除: " + rev.Path);
                // The latest revision is the file itself and is refused with a message.
                if (rev.IsLastRevData)
                {
                    Error.Message = string.Format("最新の履歴は削除できません。\n{0}", rev.Path);
                    ret = Failed(bgworker, rev.Path);
                    continue;
                }
                var item = new MutexItem(rev.MasterPath, false);
                var fm = GetFileManager(item);
                using (var db = rev.Owner.OpenDB())
                {
                    // The backup file is deleted only when it exists. The row is deleted only if
                    // no existing backup file failed to delete, and either failure is reported.
                    if ((fm.ExistRevFile(item, rev) && !fm.DeleteRevFile(item, rev)) || !db.DeleteRevision(rev.ID))
                        ret = Failed(bgworker, rev.Path);
                }
            }
            return ret;
        }

        /// <summary>
        /// Brings back the revision's data as the file's new latest revision.
        /// </summary>
        /// <returns>追加したリビジョン（失敗時はnull）</returns>
        public Revision Restore(Revision source, string comment, BackgroundWorker bgworker)
        {
            try
            {
                // The database comes from the revision's owner, so this works for the local
                // history and for managed files alike.
                var item = new MutexItem(source.MasterPath, false);
                using (var db = source.Owner.OpenDB())
                {
                    return RestoreRevision(db, item, source.Owner, source, comment, bgworker);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return null;
            }
        }

        #endregion

        #region private

        private static FileManager GetFileManager(MutexItem item)
        {
            // Items under an FTP root use the FTP file manager; all others use the file system.
            return item.IsUsedFTP ? new FtpFileManager() : new FileManager();
        }

        private static bool Fail(string format, params object[] args)
        {
            Error.Message = string.Format(format, args);
            return false;
        }

        private static bool ExistsServer(MutexItem item)
        {
            // A file that is not on the share sets the message and gives false.
            return item.Exists(true) || Fail("{0} が共有フォルダーに存在しません。", item.ServerPath);
        }

        private static void Report(BackgroundWorker bgworker, int percent, string log)
        {
            // ReportProgress throws when the worker does not report progress, so such a worker is
            // skipped. The percent is sent in tenths: 37 becomes 370.
            if (bgworker != null && bgworker.WorkerReportsProgress)
                bgworker.ReportProgress(percent * 10, log);
        }

        private static bool Failed(BackgroundWorker bgworker, string path)
        {
            // The failure line names the path and the current Error.Message text, at progress 0.
            Report(bgworker, 0, string.Format("失敗: {0} {1}", path, Error.GetMessageText(false)));
            return false;
        }

        /// <summary>
        /// The files of the items, folders expanded to every file below them that infolder, when
        /// given, takes.
        /// </summary>
        private static IEnumerable<MutexItem> GetAllFiles(IEnumerable<MutexItem> items, Func<MutexItem, bool> infolder = null)
        {
            foreach (var item in items)
            {
                // A file is returned as it is, even when infolder would reject it.
                if (!item.IsFolder)
                {
                    yield return item;
                    continue;
                }
                // A folder gives its subfolders, expanded in turn, then its files; infolder
                // filters what comes from below.
                foreach (var file in GetAllFiles(item.GetFolders().Concat(item.GetFiles())).Where(infolder ?? (file => true)))
                    yield return file;
            }
        }

        /// <summary>
        /// The history of the item, registered first if needed. A file already on the share that
        /// has no revision yet gets one for its present data, so that data can be backed up.
        /// </summary>
        private static HistoryManager LoadHistory(Database.Mutex db, MutexItem item, bool onserver)
        {
            // The master is registered first, so a file with no history gets an ID.
            long id = db.AddMaster(item.ServerPath);
            if (id == 0) return null;
            var history = new HistoryManager(typeof(Database.Mutex));
            if (!history.Load(item.ServerPath)) return null;
            // A file on the share with no revision gets a Created revision with its write time,
            // size and no user, so BackupRevFile has a revision to store it under.
            if (history.LastRevision == null && onserver)
            {
                DateTime date;
                item.GetLastModified(true, out date);
                if (db.AddRevision(id, WatcherChangeTypes.Created, date, item.ServerPath, string.Empty, string.Empty, item.GetSize(true)) == 0) return null;
                // Reloads so the caller sees the added revision.
                if (!history.Load(item.ServerPath)) return null;
            }
            return history;
        }

        private static Revision RestoreRevision(Database.History db, MutexItem item, HistoryManager history, Revision source, string comment, BackgroundWorker bgworker)
        {
            var lastrev = history.LastRevision;
            // The new revision takes its data from the source revision, inside the same history.
            var newrev = new Revision(history, source);
            long size;
            // The file manager puts the source data back in place and reports its size.
            if (!GetFileManager(item).RestoreRevFile(bgworker, item, newrev, lastrev, out size)) return null;
            // Restoring over a deletion gives a Created revision, otherwise a Changed one.
            long revid = db.AddRevision(history.ID, lastrev.Type.HasFlag(WatcherChangeTypes.Deleted) ? WatcherChangeTypes.Created : WatcherChangeTypes.Changed,
                DateTime.Now, history.Path, Environment.UserName, comment, size);
            // The restore link ties the new revision to the source revision.
            if (revid == 0 || !db.AddRestore(history.ID, revid, source.ID)) return null;
            // The new revision is added to the owner, so the revisions a window shows stay the owner's.
            var row = db.GetRevisions(history.ID).LastOrDefault();
            if (row == null) return null;
            history.Items.Add(new Revision(history, row));
            return history.LastRevision;
        }

        private bool Run(IEnumerable<MutexItem> items, BackgroundWorker bgworker, int start, int end, string command, Func<Database.Mutex, MutexItem, bool> action)
        {
            try
            {
                // Read into a list once, so the count for progress is known and any folder
                // expansion runs inside the try.
                var list = items.ToList();
                bool ret = true;
                using (var db = new Database.Mutex())
                {
                    for (int index = 0; index < list.Count; index++)
                    {
                        // Cancelling returns false without the final report; items already done
                        // stay done.
                        if (bgworker?.CancellationPending == true) return false;
                        var item = list[index];
                        // With start 0, end 100 and 4 items, index 2 reports 50 percent, sent as
                        // 500.
                        Report(bgworker, start + (end - start) * index / list.Count, string.Format("{0}: {1}", command, item.ServerPath));
                        PreFileTransferEvent?.Invoke(item);
                        bool done = action(db, item);
                        // Refresh drops the cached state, so the post-transfer handlers and later
                        // reads see the command's result.
                        item.Refresh();
                        PostFileTransferEvent?.Invoke(item);
                        if (done)
                            this.processfiles.Add(item.LocalPath);
                        else
                            ret = Failed(bgworker, item.ServerPath);
                    }
                }
                // The last report moves progress to end with an empty log line.
                Report(bgworker, end, string.Empty);
                return ret;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        #endregion
    }
}
