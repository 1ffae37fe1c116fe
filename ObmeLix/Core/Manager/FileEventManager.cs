using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// Queue of the file-system changes under a FileDirManager's folders, worked off by a
    /// background worker that the derived class supplies.
    /// </summary>
    public abstract class FileEventManager
    {
        protected readonly FileDirManager dirmgr;
        protected readonly ConcurrentQueue<FileSystemEventArgs> events = new ConcurrentQueue<FileSystemEventArgs>();
        private readonly BackgroundWorker bgworker = new BackgroundWorker();

        protected FileEventManager(FileDirManager dirmgr)
        {
            this.dirmgr = dirmgr;
            this.bgworker.DoWork += new DoWorkEventHandler(this.BackgroundWorker_DoWork);
        }

        public SearchManagerIndex SearchManagerIndex { get { return this.dirmgr.SearchManagerIndex; } }

        /// <summary>
        /// Queues a change outside the excluded folders and starts the worker if it is idle.
        /// </summary>
        internal void Add(FileSystemEventArgs e)
        {
            if (this.dirmgr.HasExclude(e.FullPath)) return;
            this.events.Enqueue(e);
            lock (this.bgworker)
            {
                if (!this.bgworker.IsBusy) this.bgworker.RunWorkerAsync();
            }
        }

        protected abstract void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e);
    }
}
