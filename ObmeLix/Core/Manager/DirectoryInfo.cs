using System.Collections.Generic;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// A folder of the folder-selection tree, with its check state (Enable) and its sub folders.
    /// The check state is the folder manager's: a folder is checked when the manager looks after it.
    /// </summary>
    public class DirectoryInfo
    {
        private readonly FileDirManager manager;

        public DirectoryInfo(string path, FileDirManager manager)
        {
            this.Path = path;
            this.manager = manager;
        }

        public string Name { get { var name = PathIO.GetFileName(this.Path); return string.IsNullOrEmpty(name) ? this.Path : name; } }

        public string Path { get; private set; }

        /// <summary>
        /// Checking takes the folder out of the excluded folders, and includes it if that is not
        /// enough; unchecking takes it out of the included folders, and excludes it if a folder
        /// above it is still included.
        /// </summary>
        public bool Enable
        {
            get { return this.manager.Exists(this.Path); }
            set
            {
                if (value == Enable) return;
                (value ? this.manager.Excludes : this.manager.Includes).RemoveAll(item => PathIO.Equal(item.Key, this.Path));
                if (value != Enable)
                    (value ? this.manager.Includes : this.manager.Excludes).Add(new StringPair(this.Path, string.Empty));
            }
        }

        public IEnumerable<DirectoryInfo> Items
        {
            get { return (PathIOEx.GetFolders(this.Path, null, false) ?? new string[0]).Select(path => new DirectoryInfo(path, this.manager)); }
        }
    }
}
