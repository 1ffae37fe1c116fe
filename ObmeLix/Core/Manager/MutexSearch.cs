using System;
using System.Collections.Generic;
using System.Linq;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// Search results below a folder as a folder of their own: the files whose name holds the
    /// text, optionally only the checked-out ones, or only the ones not yet checked in (new files
    /// and files checked out by the user).
    /// </summary>
    public class MutexSearch : MutexItem
    {
        private readonly MutexItem current;
        private readonly string text;
        private readonly bool checkoutOnly;
        private readonly bool uncheckin;

        public MutexSearch(object window, MutexItem current, string text, bool checkoutOnly, bool uncheckin = false)
        {
            this.current = current;
            this.root = MutexDirManager.FindRoot(current?.ServerPath);
            this.text = text ?? string.Empty;
            this.checkoutOnly = checkoutOnly;
            this.uncheckin = uncheckin;
            this.Name = this.text;
            this.ServerPath = current?.ServerPath ?? string.Empty;
            this.LocalPath = current?.LocalPath ?? string.Empty;
        }

        public override bool IsSearch { get { return true; } }

        public override bool IsFolder { get { return true; } }

        public override MutexItem[] GetFiles()
        {
            var result = new List<MutexItem>();
            if (this.current == null) return result.ToArray();
            var folders = new Stack<MutexItem>(new MutexItem[] { this.current });
            while (folders.Count > 0)
            {
                var folder = folders.Pop();
                foreach (var sub in folder.GetFolders()) folders.Push(sub);
                result.AddRange(folder.GetFiles().Where(item =>
                    item.Name.IndexOf(this.text, StringComparison.OrdinalIgnoreCase) >= 0
                    && (!this.checkoutOnly || item.IsCheckout(null))
                    && (!this.uncheckin || (item.Exists(false) && (!item.Exists(true) || item.IsCheckoutMySelf)))));
            }
            return result.ToArray();
        }

        public override MutexItem[] GetFolders()
        {
            return new MutexItem[0];
        }
    }
}
