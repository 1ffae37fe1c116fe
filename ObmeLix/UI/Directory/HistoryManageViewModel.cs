/*
 * Supplies the folder management screen with the history folder settings: headers for the two
 * lists, drive nodes from TLSetting.HistoryDir, and include and exclude lists limited to folders
 * that exist. Save writes those same settings back.
 */
using System.Collections.Generic;
using System.Linq;
using ObmeLix.Setting;
using ObmeLix.Common;

namespace ObmeLix.UI.Directory
{
    public class HistoryManageViewModel : ManagementViewModel
    {
        public HistoryManageViewModel(ManagementView view)
            : base(view)
        {
        }

        public override string IncludeHeader
        {
            get { return "履歴管理するフォルダー"; }
        }

        public override string ExcludeHeader
        {
            get { return "履歴管理から除外するフォルダー"; }
        }

        public override bool Save()
        {
            return TLSetting.HistoryDir.Save();
        }

        public override IEnumerable<TreeNode> Drives
        {
            // Each drive becomes a root TreeNode tied to this view and to HistoryDir, so its
            // checkbox reads and writes that manager.
            get { return TLSetting.HistoryDir.Drives.Select(drive => new TreeNode(drive, mgrview, TLSetting.HistoryDir)); }
        }

        public override IEnumerable<ListItem> Includes
        {
            get { return TLSetting.HistoryDir.Includes.Where(item => PathIO.ExistsFolder(item.Key)).Select(item => new ListItem(item)); }
        }

        public override IEnumerable<ListItem> Excludes
        {
            get { return TLSetting.HistoryDir.Excludes.Where(item => PathIO.ExistsFolder(item.Key)).Select(item => new ListItem(item)); }
        }
    }
}
