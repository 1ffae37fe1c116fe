/*
 * Wraps one folder entry of an include or exclude list for display, and exposes the entry's key as
 * its path.
 */
using ObmeLix.Common;

namespace ObmeLix.UI.Directory
{
    /// <summary>
    /// リスト項目
    /// </summary>
    public class ListItem
    {
        private readonly StringPair dirInfo;

        public ListItem(StringPair dir)
        {
            dirInfo = dir;
        }

        /// <summary>
        /// フォルダのフルパス
        /// </summary>
        public string Path { get { return dirInfo.Key; } }
    }
}
