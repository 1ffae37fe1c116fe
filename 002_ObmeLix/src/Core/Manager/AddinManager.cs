using System.Collections.Generic;

using ObmeLix.Addin;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// The file plug-ins in one place: the reference readers (TLLibSearch, TLLibReplace) that
    /// MutexItem asks for references, and the hooks (TLLibMutex) that MutexManager calls around
    /// each command.
    /// </summary>
    public static class AddinManager
    {
        public static readonly List<TLLibSearch> Searches = new List<TLLibSearch>();

        public static readonly List<TLLibMutex> Mutexes = new List<TLLibMutex>();
    }
}
