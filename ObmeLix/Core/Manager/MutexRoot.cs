/*
 * Wraps one registered management folder built from a database row and keeps its FTP password
 * encrypted in memory, using the unlock hash as the key. The Password property decrypts and
 * encrypts on each access. IsAuthenticatePassword checks a candidate against the stored SHA-256
 * hash, and Save writes the fields back in the constructor's order. Contains and GetRelativePath
 * map a server, local or FTP path inside the root to a backslash path relative to it.
 */
using System;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// 管理フォルダー（MANAGEMENT の1行）。値の並びは ID, NAME, SERVERPATH, FTP, BACKUPPATH,
    /// USERNAME, PASSWORD（HASH で暗号化した FTP パスワード）, LOCALPATH, COMMENT, HASH（ロック解除
    /// パスワードの SHA-256）です。
    /// </summary>
    public class MutexRoot : MutexItem
    {
        private readonly int id;
        private byte[] password;
        private readonly byte[] hash;

        /// <summary>
        /// Values need at least ten entries in the summary's order. A missing text value becomes an
        /// empty string, and a missing password or hash becomes null. The root is set to itself.
        /// </summary>
        public MutexRoot(object[] values)
        {
            this.id = Convert.ToInt32(values[0]);
            this.Name = values[1] as string ?? string.Empty;
            this.ServerPath = values[2] as string ?? string.Empty;
            this.FTPPath = values[3] as string ?? string.Empty;
            this.BackupPath = values[4] as string ?? string.Empty;
            this.UserName = values[5] as string ?? string.Empty;
            this.password = values[6] as byte[];
            this.LocalPath = values[7] as string ?? string.Empty;
            this.Comment = values[8] as string ?? string.Empty;
            this.hash = values[9] as byte[];
            this.root = this;
        }

        public override int ID { get { return this.id; } }

        public new string Name { get { return base.Name; } set { base.Name = value; } }

        public string Comment { get; set; }

        public override bool IsFolder { get { return true; } }

        public override string Password
        {
            // Null or empty stored bytes give an empty string without decrypting.
            get { return this.password == null || this.password.Length == 0 ? string.Empty : Utility.DecryptString(this.password, this.hash); }
            // An empty password is kept as null, which Save writes as an empty byte array.
            set { this.password = string.IsNullOrEmpty(value) ? null : Utility.EncryptString(value, this.hash); }
        }

        public override bool IsAuthenticatePassword(string password)
        {
            // With no stored hash, no password authenticates; a null password is hashed as an
            // empty string.
            return this.hash != null && this.hash.SequenceEqual(Utility.CreateSHA256Hash(password ?? string.Empty));
        }

        /// <summary>
        /// True when no other registered root holds, or lies inside, this root's shared folder
        /// (server) or work folder (not server).
        /// </summary>
        public bool CheckConflictPath(bool server)
        {
            // Paths clash in both directions, so nesting either way is a conflict.
            var path = server ? this.ServerPath : this.LocalPath;
            // An unsaved root with ID 0 is compared against every registered root. Otherwise the
            // entry with this root's ID is skipped.
            return !MutexDirManager.Roots.Where(root => root.ID != this.ID || this.ID == 0)
                .Select(root => server ? root.ServerPath : root.LocalPath)
                .Any(other => PathIO.IsSubFolder(other, path) || PathIO.IsSubFolder(path, other));
        }

        public bool Save()
        {
            try
            {
                using (var db = new Database.Mutex())
                {
                    // No FTP password is stored as empty data: SQL Server takes no untyped NULL into
                    // an image column.
                    return db.SaveRoot(new object[] { this.id, this.Name, this.ServerPath, this.FTPPath, this.BackupPath,
                        this.UserName, this.password ?? new byte[0], this.LocalPath, this.Comment, this.hash });
                }
            }
            catch (Exception ex)
            {
                // The full exception is logged, and only its message is kept for display.
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        internal bool Contains(string path)
        {
            // The FTP test runs only when an FTP path is set and the path itself is an FTP path.
            return PathIO.IsSubFolder(this.ServerPath, path) || PathIO.IsSubFolder(this.LocalPath, path)
                || (!string.IsNullOrEmpty(this.FTPPath) && FTPIO.IsFTPPath(path) && IsFtpSubPath(path));
        }

        /// <summary>
        /// パスの管理フォルダーからの相対パス（\ 区切り）
        /// </summary>
        internal string GetRelativePath(string path)
        {
            // The server path is tried before the local one, and the first match wins.
            foreach (var rootpath in new string[] { this.ServerPath, this.LocalPath })
            {
                if (PathIO.IsSubFolder(rootpath, path))
                    return path.Substring(rootpath.TrimEnd('\\', '/').Length).Trim('\\', '/').Replace('/', '\\');
            }
            if (!string.IsNullOrEmpty(this.FTPPath) && IsFtpSubPath(path))
                return Uri.UnescapeDataString(path.Substring(this.FTPPath.TrimEnd('/').Length)).Trim('/').Replace('/', '\\');
            // Paths outside the root give an empty string, as does the root itself.
            return string.Empty;
        }

        private bool IsFtpSubPath(string path)
        {
            var ftp = this.FTPPath.TrimEnd('/');
            return path.TrimEnd('/').Equals(ftp, StringComparison.OrdinalIgnoreCase) || path.StartsWith(ftp + "/", StringComparison.OrdinalIgnoreCase);
        }
    }
}
