/*
 * Carries out the same managed-file and revision operations against an FTP server, through FTPIO
 * with each item's FTPPath, UserName and Password. Steps on the local side, and a few reads, still
 * go through PathIO or the base class. The constructor configures FTPIO from the settings before
 * any transfer. Unlike the file-share version, this one never sets read-only attributes, takes
 * revision sizes from Revision.Size, and stages a restore next to the item's FTPPath.
 */
namespace ObmeLix.Core.Manager
{
    using ObmeLix.Common;
    using System;
    using System.ComponentModel;
    using ObmeLix.Setting;
    using System.IO;

    internal class FtpFileManager : FileManager
    {
        internal FtpFileManager()
        {
            // FTPIO is initialized by a call on the type itself, using the keep-alive and
            // passive-mode settings as they are when this object is constructed.
            FTPIO.Initialize(TLSetting.System.MutexFtpKeepAlive, TLSetting.System.MutexFtpUsePassive);
        }

        #region 管理ファイル

        internal override bool DownloadFile(BackgroundWorker bgworker, MutexItem item)
        {
            // The size is read through PathIO from ServerPath and not over FTP. It is then passed
            // by ref to FTPIO.DownloadFile.
            long filesize = 0;
            PathIO.GetFileSize(item.ServerPath, out filesize);

            return FTPIO.DownloadFile(item.FTPPath, item.LocalPath, item.UserName, item.Password, bgworker, ref filesize);
        }

        internal override bool UploadTempFile(BackgroundWorker bgworker, MutexItem item, string appendname)
        {
            // The URI is built once, so the cleanup delete below targets exactly the upload
            // target. For example, FTPPath "/x/a.doc" with ".tmp" gives the URI for
            // "/x/a.doc.tmp".
            var ftpuri = FTPIO.GetFtpUri(item.FTPPath + appendname);
            if (!FTPIO.UploadFile(item.LocalPath, ftpuri, item.UserName, item.Password, bgworker))
            {
                // After a failed upload the partial temporary file is removed, and the result of
                // that delete is ignored.
                FTPIO.DeleteFile(ftpuri, item.UserName, item.Password);
                return false;
            }
            return true;
        }

        internal override bool RenameTempFile(MutexItem item, string appendname)
        {
            return FTPIO.RenameFile(item.FTPPath + appendname, item.FTPPath, item.UserName, item.Password);
        }

        internal override bool DeleteTempFile(MutexItem item, string appendname)
        {
            return FTPIO.DeleteFile(item.FTPPath + appendname, item.UserName, item.Password);
        }

        internal override bool CreateDirectory(MutexItem item, bool server)
        {
            // Only the server side uses FTP: an existing remote folder returns true, and otherwise
            // the folder is created. The local side goes to the base version and its exception
            // handling. FTP calls here have no try block of their own.
            if (server)
            {
                // 対象のフォルダーが存在しない場合は作成する。
                var path = item.IsFolder ? item.FTPPath : FTPIO.GetParentPath(item.FTPPath);
                if (FTPIO.ExistsFolder(path, item.UserName, item.Password))
                    return true;
                return FTPIO.CreateDirectory(path, item.UserName, item.Password);
            }
            else
            {
                return base.CreateDirectory(item, server);
            }
        }

        /// <summary>
        /// Empty override, so the MutexCheckinReadonly setting has no effect for FTP items.
        /// </summary>
        internal override void SetReadonlyServerFile(MutexItem item)
        { }

        internal override bool RenameFile(BackgroundWorker bgworker, MutexItem item, MutexItem rename)
        {
            // A rename is done with FTPIO.MoveFile, the same call that MoveFile uses.
            return FTPIO.MoveFile(item.FTPPath, rename.FTPPath, item.UserName, item.Password, bgworker);
        }

        internal override bool MoveFile(BackgroundWorker bgworker, MutexItem item, MutexItem dest)
        {
            return FTPIO.MoveFile(item.FTPPath, dest.FTPPath, item.UserName, item.Password, bgworker);
        }

        internal override bool DeleteFile(MutexItem item)
        {
            return FTPIO.DeleteFile(item.FTPPath, item.UserName, item.Password);
        }

        internal override bool DeleteDirectory(MutexItem item)
        {
            // The local folder is always deleted first. The FTP folder is deleted only if
            // ServerPath exists as a folder according to PathIO. Writing the FTP call before "&&
            // ret" means it still runs when the local delete failed, and the result is true only
            // if both succeeded.
            bool ret = PathIO.DeleteDirectory(item.LocalPath, true);
            if (PathIO.ExistsFolder(item.ServerPath))
            {
                ret = FTPIO.DeleteDirectory(item.FTPPath, item.UserName, item.Password) && ret;
            }
            return ret;
        }

        #endregion

        #region 履歴ファイル

        internal override bool ExistRevFile(MutexItem item, Revision rev)
        {
            // Existence is checked on the FTP server at the revision's BackupPath.
            return FTPIO.ExistFile(rev.BackupPath, item.UserName, item.Password);
        }

        internal override bool DownloadRevFile(BackgroundWorker bgworker, MutexItem item, Revision rev, string localpath)
        {
            PathIO.DeleteFile(localpath, true);

            // The newest revision is still copied from MasterPath through PathIO. Older ones are
            // downloaded over FTP, with a copy of rev.Size passed by ref.
            if(rev.IsLastRevData)
            {
                return PathIO.CopyFile(rev.MasterPath, localpath, bgworker);
            }
            else
            {
                var size = rev.Size;
                return FTPIO.DownloadFile(rev.BackupPath, localpath, item.UserName, item.Password, bgworker, ref size);
            }
        }

        internal override bool BackupRevFile(BackgroundWorker bgworker, MutexItem item, Revision rev, bool copy = false)
        {
            // Copy mode copies on the FTP server using rev.Size, and move mode moves the file. In
            // both cases the FTPIO result is returned directly, and no read-only attribute is set.
            if (copy)
            {
                var size = rev.Size;
                return FTPIO.CopyFile(item.FTPPath, rev.BackupPath, item.UserName, item.Password, bgworker, ref size);
            }
            else
            {
                return FTPIO.MoveFile(item.FTPPath, rev.BackupPath, item.UserName, item.Password, bgworker);
            }
        }

        internal override bool DeleteRevFile(MutexItem item, Revision rev)
        {
            // The path comes from rev.GetBackupPath(item.BackupPath), not from rev.BackupPath as
            // in the other revision methods.
            return FTPIO.DeleteFile(rev.GetBackupPath(item.BackupPath), item.UserName, item.Password);
        }

        /// <summary>
        /// filesize is taken from restorerev.Size rather than measured. The staged file sits next
        /// to item.FTPPath and is finally renamed onto FTPPath, not MasterPath. There is no
        /// last-write-time step and no attribute step.
        /// </summary>
        internal override bool RestoreRevFile(BackgroundWorker bgworker, MutexItem item, Revision restorerev, Revision lastrev, out long filesize)
        {
            string tmp = item.FTPPath + Const.TEMP_FILEEXT;
            try
            {
                {
                    // コピー元に上げるデータのサイズ
                    filesize = restorerev.Size;

                    // まずはサーバーに一度リストアするファイルを送信
                    if (!FTPIO.CopyFile(restorerev.Source.BackupPath, tmp, item.UserName, item.Password, bgworker, ref filesize))
                        return false;

                    // 現在のバージョンが削除や名前の変更でない場合は、現在のファイルを BackupPath に移動
                    if (!lastrev.Type.HasFlag(WatcherChangeTypes.Deleted) && !lastrev.Type.HasFlag(WatcherChangeTypes.Renamed))
                    {
                        if (!FTPIO.MoveFile(item.FTPPath, lastrev.BackupPath, item.UserName, item.Password, bgworker))
                            return false;
                    }

                    return FTPIO.RenameFile(tmp, item.FTPPath, item.UserName, item.Password);
                }
            }
            finally
            {
                // The finally block checks over FTP whether the staging file remains. After a
                // successful rename it does not remain, and after an earlier failure it is deleted
                // without checking the result.
                if (FTPIO.ExistFile(tmp, item.UserName, item.Password))
                {
                    // 成否は問わない
                    FTPIO.DeleteFile(tmp, item.UserName, item.Password);
                }
            }
        }

        internal override bool RollbackRevFile(BackgroundWorker bgworker, MutexItem item, Revision lastrev)
        {
            // The backup of the last revision is moved back onto the item's FTP path.
            return FTPIO.MoveFile(lastrev.BackupPath, item.FTPPath, item.UserName, item.Password, bgworker);
        }
        #endregion
    }
}
