/*
 * Maps one path to its place under a managed root and reads the item's database state on demand.
 * The constructor finds the root, takes the path relative to it and builds the share, work-folder
 * and FTP paths from the root's paths. ID, IsReadonly and IsCheckout call Load, which reads the
 * master ID, status and user once and caches them until Refresh. The command properties and
 * GetOverlayType combine that state with whether the files exist on disk and their write times.
 * The reference methods ask the search plug-ins which files a file uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ObmeLix.Common;
using ObmeLix.Setting;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// A managed file or folder. Any of its shared-folder, work-folder or FTP paths gives the item;
    /// the others are mapped through the root that manages it. An unmanaged path gives empty paths.
    /// The database state (MASTER ID, status, user) is read on first use.
    /// </summary>
    public class MutexItem
    {
        protected MutexRoot root = null;
        /// <summary>
        /// Null means IsFolder asks the disk each time it is read.
        /// </summary>
        private readonly bool? folder = null;
        /// <summary>
        /// Set by Load and cleared by Refresh; while it is true, the cached id, status and username
        /// are used.
        /// </summary>
        private bool loaded = false;
        private int id = 0;
        private MutexStatus status = MutexStatus.eNone;
        private string username = string.Empty;

        protected MutexItem()
        {
            // All strings start empty, so an unmanaged item has empty paths rather than null.
            this.ServerPath = this.LocalPath = this.FTPPath = this.BackupPath = this.UserName = this.Name = string.Empty;
        }

        public MutexItem(string path)
            : this(path, null)
        { }

        /// <param name="isfolder">True for a folder, false for a file, null to look at the disk.</param>
        public MutexItem(string path, object isfolder)
            : this()
        {
            // Any argument that is not a bool, including null, leaves folder null.
            this.folder = isfolder as bool?;
            this.root = MutexDirManager.FindRoot(path);
            this.Name = PathIO.GetFileName(path);
            if (this.root == null)
                return;

            // An empty relative path means the path is the root itself.
            var relative = this.root.GetRelativePath(path);
            // The relative path is joined to each root path. With relative a\b.txt, the share and
            // work paths become the root's paths joined with a\b.txt.
            this.ServerPath = relative.Length == 0 ? this.root.ServerPath : PathIO.CombinePath(this.root.ServerPath, relative);
            this.LocalPath = relative.Length == 0 ? this.root.LocalPath : PathIO.CombinePath(this.root.LocalPath, relative);
            if (!string.IsNullOrEmpty(this.root.FTPPath))
                this.FTPPath = relative.Length == 0 ? this.root.FTPPath : FTPIO.CombinePath(this.root.FTPPath, relative.Replace('\\', '/'));
            this.BackupPath = this.root.BackupPath;
            this.UserName = this.root.UserName;
            // The root item takes the root's Name; any other item takes the file name of its share
            // path.
            this.Name = relative.Length == 0 ? this.root.Name : PathIO.GetFileName(this.ServerPath);
        }

        #region properties

        /// <summary>
        /// The share path is the key; GetChildren and GetAllReferenceItems remove duplicates by it,
        /// ignoring case.
        /// </summary>
        public string Key { get { return this.ServerPath; } }

        /// <summary>MASTER の ID（未登録なら0）</summary>
        public virtual int ID { get { Load(); return this.id; } }

        public string Name { get; protected set; }

        public string ServerPath { get; set; }

        public string LocalPath { get; set; }

        public string FTPPath { get; set; }

        public string BackupPath { get; set; }

        public string UserName { get; set; }

        public virtual string Password
        {
            // The password lives on the root, so every item under that root reads and sets the
            // same one.
            get { return this.root?.Password ?? string.Empty; }
            set { if (this.root != null) this.root.Password = value; }
        }

        public virtual bool IsFolder
        {
            // A folder on either side counts as a folder; if neither exists, for example after a
            // deletion, the item counts as a file.
            get { return this.folder ?? (PathIO.ExistsFolder(this.ServerPath) || PathIO.ExistsFolder(this.LocalPath)); }
        }

        public bool IsValid { get { return this.root != null; } }

        public bool IsUsedFTP { get { return this.root != null && !string.IsNullOrEmpty(this.root.FTPPath); } }

        public bool IsCheckoutMySelf { get { return IsCheckout(Environment.UserName); } }

        /// <summary>
        /// このファイルを参照しているファイル（各ファイルの最新リビジョンの参照関係から）
        /// </summary>
        public IEnumerable<MutexItem> UsedItems
        {
            get
            {
                using (var db = new Database.Mutex())
                {
                    // Each path returned becomes a file item.
                    return db.GetUsedPaths(this.ID).Select(path => new MutexItem(path, false)).ToList();
                }
            }
        }

        public MutexItem Parent
        {
            get
            {
                // A root (an item that is its own root) and an unmanaged item have no parent.
                if (this.root == null || this.root == this) return null;
                var parent = PathIO.GetParentPath(this.ServerPath);
                // When the parent is the root's share path, the shared root object is returned;
                // otherwise a new folder item is built.
                return PathIO.Equal(parent, this.root.ServerPath) ? this.root : new MutexItem(parent, true);
            }
        }

        public virtual bool IsRecycle { get { return false; } }

        public virtual bool IsSearch { get { return false; } }

        public bool IsEnableDownloadCommand { get { return Exists(true); } }

        /// <summary>
        /// A folder is enabled whenever it is on the share, since its files are checked one by one.
        /// A file must be checked out by nobody and not be read-only.
        /// </summary>
        public bool IsEnableCheckoutCommand { get { return Exists(true) && (IsFolder || (!IsCheckout(null) && !IsReadonly())); } }

        /// <summary>
        /// A folder needs its work folder. A file needs the user's own checkout, or must exist only
        /// in the work folder as a new file.
        /// </summary>
        public bool IsEnableCheckinCommand { get { return IsFolder ? Exists(false) : (IsCheckoutMySelf || (!Exists(true) && Exists(false))); } }

        public bool IsEnableCancelCheckoutCommand { get { return IsFolder || IsCheckoutMySelf; } }

        #endregion

        #region methods

        public bool EqualPath(string path)
        {
            return PathIO.Equal(path, this.ServerPath) || PathIO.Equal(path, this.LocalPath);
        }

        public bool Exists(bool server)
        {
            var path = server ? this.ServerPath : this.LocalPath;
            return PathIO.ExistsFile(path) || PathIO.ExistsFolder(path);
        }

        public bool IsReadonly()
        {
            Load();
            return this.status.HasFlag(MutexStatus.eReadonly);
        }

        /// <param name="user">null はユーザーを問わない</param>
        public bool IsCheckout(string user)
        {
            Load();
            // The user name is compared ignoring case.
            return this.status.HasFlag(MutexStatus.eCheckout) && (user == null || string.Compare(user, this.username, true) == 0);
        }

        public string GetCheckoutUserName()
        {
            return IsCheckout(null) ? this.username : string.Empty;
        }

        /// <summary>
        /// Files of the folder on the share and in the work folder (new files not yet checked in).
        /// </summary>
        public virtual MutexItem[] GetFiles()
        {
            return GetChildren(false);
        }

        public virtual MutexItem[] GetFolders()
        {
            return GetChildren(true);
        }

        public bool GetLastModified(bool server, out DateTime lastModified)
        {
            return PathIO.GetLastWriteTime(server ? this.ServerPath : this.LocalPath, out lastModified);
        }

        public OverlayType GetOverlayType()
        {
            return GetOverlayType(Environment.UserName);
        }

        /// <param name="user">自分のチェックアウトとみなすユーザー</param>
        public OverlayType GetOverlayType(string user)
        {
            // The checks run in order and the first that applies decides the icon. Each icon also
            // needs its setting on; otherwise the result is eNone.
            if (this.root == null || IsFolder) return OverlayType.eNone;
            var system = TLSetting.System;
            if (!Exists(true))
                return Exists(false) && system.MutexExpAddOverlayIcon ? OverlayType.ePlus : OverlayType.eNone;
            if (IsReadonly())
                return system.MutexExpReadonlyOverlayIcon ? OverlayType.eReadonly : OverlayType.eNone;
            if (IsCheckout(null))
                return system.MutexExpCheckoutOverlayIcon ? (IsCheckout(user) ? OverlayType.eSelfCheckout : OverlayType.eOtherCheckout) : OverlayType.eNone;
            // The share's write time is read without checking the result.
            DateTime server, local;
            GetLastModified(true, out server);
            // A missing or unreadable work file, or a share file newer than it, gives the refresh
            // icon.
            if (!GetLastModified(false, out local) || server > local)
                return system.MutexExpUpdateOverlayIcon ? OverlayType.eRefresh : OverlayType.eNone;
            // A work file newer than the share file gives the warning icon; equal times give no
            // icon.
            if (local > server)
                return system.MutexExpWarningOverlayIcon ? OverlayType.eWarning : OverlayType.eNone;
            return OverlayType.eNone;
        }

        public long GetSize(bool server)
        {
            long size;
            // A size that cannot be read gives 0.
            return PathIO.GetFileSize(server ? this.ServerPath : this.LocalPath, out size) ? size : 0;
        }

        public virtual bool IsAuthenticatePassword(string password)
        {
            return this.root != null && this.root.IsAuthenticatePassword(password);
        }

        /// <summary>
        /// 参照ファイルを参照先まで辿って取得（プラグインが対応するファイルのみ）
        /// </summary>
        public IEnumerable<MutexItem> GetAllReferenceItems(bool server)
        {
            // Follows references depth-first with a stack. Each file is pushed once, because its
            // key is checked first, so cycles end; the item itself is never returned.
            var result = new Dictionary<string, MutexItem>(StringComparer.OrdinalIgnoreCase);
            var stack = new Stack<MutexItem>(new MutexItem[] { this });
            while (stack.Count > 0)
            {
                foreach (var item in stack.Pop().GetReferenceItems(server))
                {
                    if (item.EqualPath(this.ServerPath) || result.ContainsKey(item.Key)) continue;
                    result[item.Key] = item;
                    stack.Push(item);
                }
            }
            return result.Values;
        }

        /// <summary>
        /// 直接参照しているファイル
        /// </summary>
        public IEnumerable<MutexItem> GetReferenceItems(bool server)
        {
            var path = server ? this.ServerPath : this.LocalPath;
            // Every enabled search plug-in adds its references, so the same file can come from two
            // plug-ins.
            foreach (var addin in AddinManager.Searches.Where(addin => addin.IsEnable(path)))
            {
                List<string> references;
                if (!addin.GetReferences(path, out references) || references == null) continue;
                foreach (var reference in references)
                {
                    var item = new MutexItem(reference, false);
                    // References outside the managed roots are dropped.
                    if (item.IsValid) yield return item;
                }
            }
        }

        /// <summary>
        /// 拡張子対応リスト（MutexExtensionLinkList）で関連付けられた同名のファイル
        /// </summary>
        public IEnumerable<MutexItem> GetLinkedFileItems(bool server)
        {
            var path = server ? this.ServerPath : this.LocalPath;
            var ext = PathIO.GetFileExt(path);
            // Each pair whose key equals the extension, ignoring case, gives the same path with
            // the pair's value as its extension. It is kept only if it is managed and exists on
            // the chosen side.
            return TLSetting.System.MutexExtensionLinkList
                .Where(pair => string.Compare(pair.Key, ext, true) == 0)
                .Select(pair => new MutexItem(Path.ChangeExtension(path, pair.Value), false))
                .Where(item => item.IsValid && item.Exists(server))
                .ToList();
        }

        /// <summary>
        /// Drops the database state read so far, so the next read sees the result of a command.
        /// </summary>
        internal void Refresh()
        {
            this.loaded = false;
        }

        private void Load()
        {
            // Roots and unmanaged items never read the database, so their ID stays 0 and their
            // status eNone.
            if (this.loaded || this.root == null || this.root == this) return;
            using (var db = new Database.Mutex())
            {
                Load(db);
            }
        }

        /// <summary>
        /// Reads the database state through a connection the caller keeps open.
        /// </summary>
        internal void Load(Database.Mutex db)
        {
            // The master ID is narrowed to int here.
            this.id = (int)db.GetMasterID(this.ServerPath);
            this.status = db.GetMasterStatus(this.ServerPath, out this.username);
            this.loaded = true;
        }

        /// <summary>
        /// Lists children from the share and from the work folder together, so work-only files
        /// appear as well.
        /// </summary>
        private MutexItem[] GetChildren(bool folders)
        {
            var items = new Dictionary<string, MutexItem>(StringComparer.OrdinalIgnoreCase);
            foreach (var parent in new string[] { this.ServerPath, this.LocalPath })
            {
                // Excluded paths are skipped. The folders flag is also passed to each new item, so
                // IsFolder does not touch the disk for children.
                var paths = folders ? PathIOEx.GetFolders(parent, TLSetting.IsExcludeForMutex, false) : PathIOEx.GetFiles(parent, TLSetting.IsExcludeForMutex, false);
                foreach (var item in (paths ?? new string[0]).Select(path => new MutexItem(path, folders)).Where(item => item.IsValid))
                {
                    // Both sides map to the same share-path key. The share's entry is added first
                    // and wins, and work-only children are added after it.
                    if (!items.ContainsKey(item.Key)) items[item.Key] = item;
                }
            }
            // Sorted by name in natural order.
            return items.Values.OrderBy(item => item.Name, new StrNatComparer(true)).ToArray();
        }

        #endregion
    }
}
