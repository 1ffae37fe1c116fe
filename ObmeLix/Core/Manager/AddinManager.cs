using System.Collections.Generic;

using ObmeLix.Addin;
using ObmeLix.Common;
using ObmeLix.Setting;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// The file plug-ins in one place: the reference readers (TLLibSearch, TLLibReplace) that
    /// MutexItem asks for references, the hooks (TLLibMutex) that MutexManager calls around each
    /// command, and the compare that CompareManager runs for a file type.
    /// </summary>
    public static class AddinManager
    {
        public static readonly List<TLLibSearch> Searches = new List<TLLibSearch> { new TLLibSWReplace(), new TLLibCSReplace() };

        public static readonly List<TLLibMutex> Mutexes = new List<TLLibMutex> { new TLLibSWMutex() };

        /// <summary>
        /// The Office compare for the Office extensions the settings enable, the text compare
        /// otherwise.
        /// </summary>
        public static TLLibCompare GetCompare(string ext, bool open)
        {
            var office = new TLLibOfficeCompare(TLSetting.User, TLSetting.System);
            if (open ? office.IsOpen(ext) : office.IsCompare(ext))
                return office;
            return new TLLibCompare(TLSetting.User, TLSetting.System);
        }
    }
}
