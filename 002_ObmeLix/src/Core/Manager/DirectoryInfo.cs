using System.Collections.Generic;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// A folder of the folder-selection tree, with its check state (Enable) and its sub folders.
    /// </summary>
    public class DirectoryInfo
    {
        public DirectoryInfo(string path)
        {
            this.Path = path;
        }

        public string Name { get { var name = PathIO.GetFileName(this.Path); return string.IsNullOrEmpty(name) ? this.Path : name; } }

        public string Path { get; private set; }

        public bool Enable { get; set; }

        public IEnumerable<DirectoryInfo> Items
        {
            get { return (PathIOEx.GetFolders(this.Path, null, false) ?? new string[0]).Select(path => new DirectoryInfo(path)); }
        }
    }
}
