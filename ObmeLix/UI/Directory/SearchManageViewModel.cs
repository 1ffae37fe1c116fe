/*
 * Supplies the folder management view with the search settings: its headers, drive tree roots,
 * included and excluded folders, and saving.
 */
using System.Collections.Generic;
using System.Linq;
using ObmeLix.Setting;
using ObmeLix.Common;

namespace ObmeLix.UI.Directory
{
    public class SearchManageViewModel : ManagementViewModel
    {
        public SearchManageViewModel(ManagementView view)
            : base(view)
        {
        }

        public override string IncludeHeader
        {
            get { return "検索対象のフォルダー"; }
        }

        public override string ExcludeHeader
        {
            get { return "検索対象から除外するフォルダー"; }
        }

        public override bool Save()
        {
            // Returns whatever the search settings report when saving.
            return TLSetting.SearchDir.Save();
        }

        public override IEnumerable<TreeNode> Drives
        {
            // Each read builds new root nodes bound to the search settings.
            get { return TLSetting.SearchDir.Drives.Select(drive => new TreeNode(drive, mgrview, TLSetting.SearchDir)); }
        }

        public override IEnumerable<ListItem> Includes
        {
            // Included folders that no longer exist are hidden from the list but stay in the
            // settings.
            get { return TLSetting.SearchDir.Includes.Where(item => PathIO.ExistsFolder(item.Key)).Select(item => new ListItem(item)); }
        }

        public override IEnumerable<ListItem> Excludes
        {
            // Excluded folders are filtered the same way.
            get { return TLSetting.SearchDir.Excludes.Where(item => PathIO.ExistsFolder(item.Key)).Select(item => new ListItem(item)); }
        }
    }
}
