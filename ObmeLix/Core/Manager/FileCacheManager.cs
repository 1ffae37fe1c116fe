using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// Cache of values worked out for files, keyed by path. Clear drops them when the settings
    /// they were made under are reloaded; Abort cancels the reads still running.
    /// </summary>
    public class FileCacheManager
    {
        private readonly ConcurrentDictionary<string, object> items;
        private CancellationTokenSource cancel = new CancellationTokenSource();

        public FileCacheManager(StringComparer comparer)
        {
            this.items = new ConcurrentDictionary<string, object>(comparer);
        }

        public void Abort()
        {
            var old = Interlocked.Exchange(ref this.cancel, new CancellationTokenSource());
            old.Cancel();
        }

        public void Clear()
        {
            this.items.Clear();
        }
    }
}
