using System.Collections.Generic;
using System.IO;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// Folders a background job looks after (the search index, the change history): the included
    /// folders less the excluded ones, with a watcher on each included folder that hands the
    /// changes to the event manager.
    /// </summary>
    public abstract class FileDirManager
    {
        protected List<StringPair> inclist = new List<StringPair>();
        protected List<StringPair> exclist = new List<StringPair>();
        protected FileEventManager eventmgr = null;
        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();

        protected FileDirManager()
        {
            this.SearchManagerIndex = new SearchManagerIndex();
        }

        public List<StringPair> Includes { get { return this.inclist; } }

        public List<StringPair> Excludes { get { return this.exclist; } }

        /// <summary>フォルダー選択ツリーの最上位（固定ドライブ）</summary>
        public IEnumerable<DirectoryInfo> Drives
        {
            get
            {
                return DriveInfo.GetDrives().Where(drive => drive.IsReady && drive.DriveType == DriveType.Fixed)
                    .Select(drive => new DirectoryInfo(drive.RootDirectory.FullName, this));
            }
        }

        public SearchManagerIndex SearchManagerIndex { get; private set; }

        /// <summary>
        /// 対象フォルダー配下で、除外されていないパスか
        /// </summary>
        public bool Exists(string path)
        {
            return this.inclist.Any(item => PathIO.IsSubFolder(item.Key, path)) && !HasExclude(path);
        }

        public bool HasExclude(string path)
        {
            return this.exclist.Any(item => PathIO.IsSubFolder(item.Key, path));
        }

        public abstract bool Load();

        public abstract bool Save();

        /// <summary>
        /// Starts a watcher on every included folder that exists; the events go to the event
        /// manager. Watchers of an earlier call are replaced.
        /// </summary>
        public virtual bool Watch(int InternalBufferSize)
        {
            this.watchers.ForEach(watcher => watcher.Dispose());
            this.watchers.Clear();
            if (this.eventmgr == null) return true;
            foreach (var folder in this.inclist.Select(item => item.Key).Where(PathIO.ExistsFolder))
            {
                var watcher = new FileSystemWatcher(folder) { IncludeSubdirectories = true, InternalBufferSize = InternalBufferSize };
                watcher.Created += (sender, e) => this.eventmgr.Add(e);
                watcher.Changed += (sender, e) => this.eventmgr.Add(e);
                watcher.Deleted += (sender, e) => this.eventmgr.Add(e);
                watcher.Renamed += (sender, e) => this.eventmgr.Add(e);
                watcher.EnableRaisingEvents = true;
                this.watchers.Add(watcher);
            }
            return true;
        }
    }
}
