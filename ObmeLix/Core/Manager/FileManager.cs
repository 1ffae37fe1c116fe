/*
 * Copies, renames, moves and deletes managed files and their revision backups on a file-system
 * share, with every step done through PathIO and most methods returning its success flag. An
 * upload goes in three steps: UploadTempFile writes the local file to the server path plus a
 * suffix, RenameTempFile renames that copy over the server path, and DeleteTempFile removes a
 * leftover copy. Revision methods keep older contents at each Revision's BackupPath and mark those
 * backups read-only. Every member is virtual, so a subclass can route the same calls to another
 * transport.
 */
namespace ObmeLix.Core.Manager
{
    using ObmeLix.Common;
    using System.ComponentModel;
    using ObmeLix.Setting;
    using System.IO;

    internal class FileManager
    {
        #region 管理ファイル

        /// <summary>
        /// Copies the server copy over the local working path. The worker is passed on to
        /// PathIO.CopyFile.
        /// </summary>
        internal virtual bool DownloadFile(BackgroundWorker bgworker, MutexItem item)
        {
            return PathIO.CopyFile(item.ServerPath, item.LocalPath, bgworker);
        }

        /// <summary>
        /// The upload goes to a side name, so the server file stays intact until RenameTempFile
        /// succeeds. For example, ServerPath "\\srv\a.doc" with appendname ".tmp" is written to
        /// "\\srv\a.doc.tmp".
        /// </summary>
        internal virtual bool UploadTempFile(BackgroundWorker bgworker, MutexItem item, string appendname)
        {
            return PathIO.CopyFile(item.LocalPath, item.ServerPath + appendname, bgworker);
        }

        internal virtual bool RenameTempFile(MutexItem item, string appendname)
        {
            return PathIO.RenameFile(item.ServerPath + appendname, item.ServerPath);
        }

        internal virtual bool DeleteTempFile(MutexItem item, string appendname)
        {
            return PathIO.DeleteFile(item.ServerPath + appendname, false);
        }

        /// <summary>
        /// For a folder item the path is the folder itself, and for a file it is the parent folder.
        /// The server flag chooses between ServerPath and LocalPath. An exception is logged, its
        /// message is stored in Error.Message, and the method returns false.
        /// </summary>
        internal virtual bool CreateDirectory(MutexItem item, bool server)
        {
            try
            {
                // 対象のフォルダーが存在しない場合は作成する。
                string path = server ?
                    (item.IsFolder ? item.ServerPath : PathIO.GetParentPath(item.ServerPath)) :
                    (item.IsFolder ? item.LocalPath : PathIO.GetParentPath(item.LocalPath));

                // A folder that already exists counts as success and is not created again.
                if (!PathIO.ExistsFolder(path))
                {
                    if (!PathIO.CreateDirectory(path))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (System.Exception e)
            {
                Log.WriteLine(e.ToString());
                Error.Message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Read-only marking happens only when the MutexCheckinReadonly setting is on, and the
        /// result of the attribute call is not checked.
        /// </summary>
        internal virtual void SetReadonlyServerFile(MutexItem item)
        {
            if (TLSetting.System.MutexCheckinReadonly)
            {
                PathIO.SetReadonlyFileAttribute(item.ServerPath, true);
            }
        }

        /// <summary>
        /// The worker argument is not used here, and only the two server paths take part.
        /// </summary>
        internal virtual bool RenameFile(BackgroundWorker bgworker, MutexItem item, MutexItem rename)
        {
            return PathIO.RenameFile(item.ServerPath, rename.ServerPath);
        }

        internal virtual bool MoveFile(BackgroundWorker bgworker, MutexItem item, MutexItem dest)
        {
            return PathIO.MoveFile(item.ServerPath, dest.ServerPath, bgworker);
        }

        internal virtual bool DeleteFile(MutexItem item)
        {
            return PathIO.DeleteFile(item.ServerPath, false);
        }

        internal virtual bool DeleteDirectory(MutexItem item)
        {
            // Because of &&, the local folder is deleted only after the server folder is deleted
            // successfully.
            return PathIO.DeleteDirectory(item.ServerPath, true) && PathIO.DeleteDirectory(item.LocalPath, true);
        }
        #endregion

        #region 履歴ファイル

        internal virtual bool ExistRevFile(MutexItem item, Revision rev)
        {
            // Only the revision's BackupPath is checked, and the item argument is not used.
            return PathIO.ExistsFile(rev.BackupPath);
        }

        internal virtual bool DownloadRevFile(BackgroundWorker bgworker, MutexItem item, Revision rev, string localpath)
        {
            // Any file already at localpath is deleted first, so the copy starts from an empty
            // target.
            PathIO.DeleteFile(localpath, true);

            // The newest revision is read from MasterPath, because that content has no backup yet.
            // Older revisions are read from BackupPath.
            if(rev.IsLastRevData)
            {
                return PathIO.CopyFile(rev.MasterPath, localpath, bgworker);
            }
            else
            {
                return PathIO.CopyFile(rev.BackupPath, localpath, bgworker);
            }
        }

        /// <summary>
        /// With copy false, the server file is moved into the backup, so nothing is left at
        /// ServerPath afterwards. With copy true, the server file stays. Either way the backup is
        /// then made read-only, and a failure in either step returns false.
        /// </summary>
        internal virtual bool BackupRevFile(BackgroundWorker bgworker, MutexItem item, Revision rev, bool copy = false)
        {
            if (copy)
            {
                if (!PathIO.CopyFile(item.ServerPath, rev.BackupPath, bgworker)) return false;
            }
            else
            {
                if (!PathIO.MoveFile(item.ServerPath, rev.BackupPath, bgworker)) return false;
            }

            return PathIO.SetReadonlyFileAttribute(rev.BackupPath, true);
        }

        internal virtual bool DeleteRevFile(MutexItem item, Revision rev)
        {
            return PathIO.DeleteFile(rev.BackupPath, false);
        }

        /// <summary>
        /// The restored content is staged in a temporary file next to restorerev.Path, and that
        /// file is then renamed to MasterPath. filesize is set from the source backup before any
        /// step that can return.
        /// </summary>
        internal virtual bool RestoreRevFile(BackgroundWorker bgworker, MutexItem item, Revision restorerev, Revision lastrev, out long filesize)
        {
            var tmp = restorerev.Path + Const.TEMP_FILEEXT;
            try
            {
                // コピー元に上げるデータのサイズ
                PathIO.GetFileSize(restorerev.Source.BackupPath, out filesize);

                // まずはコピー元を tmp ファイルにコピー
                if (!PathIO.CopyFile(restorerev.Source.BackupPath, tmp, bgworker))
                    return false;

                // 現在のバージョンが削除や名前の変更でない場合は、現在のファイルを BackupPath に移動
                if (!lastrev.Type.HasFlag(WatcherChangeTypes.Deleted) && !lastrev.Type.HasFlag(WatcherChangeTypes.Renamed))
                {
                    if (!PathIO.MoveFile(lastrev.Path, lastrev.BackupPath, bgworker))
                        return false;
                    // The result here is ignored, unlike the attribute call on the temporary file
                    // just below.
                    PathIO.SetReadonlyFileAttribute(lastrev.BackupPath, true);    // バックアップファイルは読み取り専用に
                }

                // コピーしたファイルから、読み取り専用属性解除
                if (!PathIO.SetReadonlyFileAttribute(tmp, false))
                    return false;

                // 最終更新日時は、復元する履歴の日付に合わせておく
                if (!PathIO.SetLastWriteTime(tmp, restorerev.Date))
                    return false;

                // tmp ファイルの名前を、MasterPath に変更
                return PathIO.RenameFile(tmp, restorerev.MasterPath);
            }
            finally
            {
                // The finally block runs on every exit. After a successful rename the temporary
                // file is gone and nothing is deleted. After any earlier failure the leftover
                // staging file is removed.
                if (PathIO.ExistsFile(tmp))
                {
                    // 成否は問わない
                    PathIO.DeleteFile(tmp, false);
                }
            }
        }

        internal virtual bool RollbackRevFile(BackgroundWorker bgworker, MutexItem item, Revision lastrev)
        {
            // The backup of the last revision is moved back to the server path, which undoes a
            // move-mode BackupRevFile.
            return PathIO.MoveFile(lastrev.BackupPath, item.ServerPath, bgworker);
        }
        #endregion
    }
}
