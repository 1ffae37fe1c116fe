/*
 * Represents one folder or drive in the management tree and reads and writes its checked state
 * through its DirectoryInfo entry and a FileDirManager. Root nodes receive the view and the
 * manager directly, while child nodes take them from their parent and are created when Children is
 * read. Each node records itself in the view's TreeNodes dictionary, which UpdateCheckBox uses to
 * notify ancestors and descendants after a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using ObmeLix.Common;
using static ObmeLix.Common.Const;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Directory
{
    /// <summary>
    /// ツリーノード
    /// </summary>
    public class TreeNode : ViewModelBase
    {
        // 所属ビュー
        protected readonly ManagementView view = null;

        // 所属ファイルマネージャとそのフォルダ
        protected readonly FileDirManager dirmgr = null;
        protected readonly DirectoryInfo dirInfo = null;

        // 親ノード
        protected readonly TreeNode parent = null;

        public TreeNode(DirectoryInfo dir, TreeNode parent)
        {
            view = parent.view;
            dirmgr = parent.dirmgr;
            dirInfo = dir;
            this.parent = parent;
            // Assigning IsChecked sets dirInfo.Enable to whether the manager already holds this
            // path.
            IsChecked = dirmgr.Exists(dirInfo.Path);
            // A later node for the same path, compared without regard to case, replaces the
            // earlier one in the dictionary.
            view.TreeNodes[dir.Path] = this;
        }

        public TreeNode(DirectoryInfo dir, ManagementView view, FileDirManager dirs)
        {
            this.view = view;
            dirmgr = dirs;
            dirInfo = dir;
            IsChecked = dirmgr.Exists(dirInfo.Path);
            this.view.TreeNodes[dir.Path] = this;
        }

        /// <summary>
        /// フォルダのフルパス
        /// </summary>
        public string Path { get { return dirInfo.Path; } }

        /// <summary>
        /// フォルダ名
        /// </summary>
        public string Label { get { return dirInfo.Name; } }

        /// <summary>
        /// true: チェック, false: チェックなし, null: 不確定
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                // Three states: an enabled node is checked; otherwise it is null when an existing
                // included folder lies beneath it, and false when none does. For example, for
                // D:\Work with D:\Work\Logs included, the prefix D:\Work\ matches and the box
                // shows as indeterminate; the added separator keeps D:\Workshop from matching.
                if (dirInfo.Enable) { return true; }
                else if (dirmgr == null) { return false; }
                else if (dirmgr.Includes.Where(dir => PathIO.ExistsFolder(dir.Key))
                                        .Any(dir => dir.Key.StartsWith(PathIO.AddLastSeparator(dirInfo.Path), StringComparison.OrdinalIgnoreCase))) { return null; }
                return false;
            }
            set
            {
                // An indeterminate (null) value is stored as not enabled.
                dirInfo.Enable = value.GetValueOrDefault();
            }
        }

        /// <summary>
        /// アイコン
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                string drivename = PathIO.GetDriveName(dirInfo.Path);
                // A path that equals its own drive name, when both are given a trailing separator,
                // is a drive root; any other path is a folder.
                if (string.Compare(PathIO.AddLastSeparator(drivename), PathIO.AddLastSeparator(dirInfo.Path)) != 0)
                {
                    // フォルダ
                    return Resource.FolderIcon;
                }
                else
                {
                    // ドライブ
                    if (PathIO.IsRemoteDrive(dirInfo.Path))
                    {
                        // ネットワークドライブ
                        return Resource.NetworkDriveIcon;
                    }
                    else
                    {
                        // ローカルドライブ
                        return Resource.LocalDriveIcon;
                    }
                }
            }
        }

        /// <summary>
        /// 子ノード
        /// </summary>
        public IEnumerable<TreeNode> Children
        {
            get
            {
                IEnumerable<TreeNode> items;
                try
                {
                    // Every read builds new child nodes, and these record themselves in TreeNodes
                    // again; if reading Items throws, null is returned and the node shows no
                    // children.
                    items = dirInfo.Items.Select(dir => new TreeNode(dir, this));
                }
                catch (Exception)
                {
                    items = null;
                }
                return items;
            }
        }

        /// <summary>
        /// 親子関係にあるツリーノードのチェックボックス表示を
        /// 更新する
        /// </summary>
        public void UpdateCheckBox()
        {
            // Notifies every registered node above or below this path, because an ancestor's
            // indeterminate state depends on which folders beneath it are included.
            var items = view.TreeNodes.Values.Where(node => PathIO.IsSubFolder(Path, node.Path) || PathIO.IsSubFolder(node.Path, Path));
            foreach (var base_item in items)
            {
                base_item.RaisePropertyChanged("IsChecked");
            }
        }

    }
}
