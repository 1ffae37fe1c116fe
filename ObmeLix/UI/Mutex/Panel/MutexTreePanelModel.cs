using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Imaging;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex.Panel
{
    /// <summary>
    /// フォルダーツリーのビューモデル
    /// </summary>
    public class MutexTreePanelModel : ViewModelBase
    {
        /// <summary>
        /// 管理フォルダー
        /// </summary>
        public ObservableCollection<MutexTreeNode> Roots { get; } = new ObservableCollection<MutexTreeNode>();

        /// <summary>
        /// 管理フォルダーを読み込んだらTrue
        /// </summary>
        public bool IsLoad { get; private set; }

        /// <summary>
        /// Reads the roots of MutexDirManager; nodes already shown are kept and read again.
        /// </summary>
        public void Load()
        {
            MutexTreeNode.Merge(this.Roots, MutexDirManager.Roots);

            this.IsLoad = true;
        }

        /// <summary>
        /// 指定のフォルダー（共有フォルダーまたは作業フォルダーのパス）のノードを読み直す
        /// </summary>
        public void Refresh(IEnumerable<string> paths)
        {
            foreach (var node in this.Roots)
            {
                node.Refresh(paths);
            }
        }
    }

    /// <summary>
    /// ツリーノード（管理フォルダー、フォルダー、ごみ箱）
    /// </summary>
    public class MutexTreeNode : ViewModelBase
    {
        private ObservableCollection<MutexTreeNode> children = null;

        public MutexTreeNode(MutexItem item)
        {
            this.Item = item;
        }

        public MutexItem Item { get; private set; }

        /// <summary>
        /// フォルダ名
        /// </summary>
        public string Label { get { return this.Item.Name; } }

        /// <summary>
        /// アイコン
        /// </summary>
        public BitmapSource Image
        {
            get
            {
                if (this.Item is MutexRoot) return Const.Resource.RootIcon;
                else if (this.Item.IsRecycle) return Const.Resource.RecycleIcon;
                else return Const.Resource.FolderIcon;
            }
        }

        /// <summary>
        /// 子ノード（初めて表示する時に読み込む）
        /// </summary>
        public ObservableCollection<MutexTreeNode> Children
        {
            get
            {
                if (this.children == null)
                {
                    this.children = new ObservableCollection<MutexTreeNode>(this.GetFolders().Select(item => new MutexTreeNode(item)));
                }
                return this.children;
            }
        }

        /// <summary>
        /// Sub folders, and for a root its recycle bin last. A folder that cannot be read shows no
        /// children.
        /// </summary>
        private MutexItem[] GetFolders()
        {
            try
            {
                var folders = this.Item.GetFolders();
                var root = this.Item as MutexRoot;
                return root == null ? folders : folders.Concat(new MutexItem[] { new MutexRecycle(root) }).ToArray();
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return new MutexItem[0];
            }
        }

        /// <summary>
        /// 子ノードを読み直す（読み込み済みの子孫も）
        /// </summary>
        public void Refresh()
        {
            if (this.children == null) return;

            Merge(this.children, this.GetFolders());
        }

        /// <summary>
        /// このノードと子孫のうち、指定のパスのノードを読み直す
        /// </summary>
        public void Refresh(IEnumerable<string> paths)
        {
            if (this.children == null) return;

            if (paths.Any(path => this.Item.EqualPath(path)))
            {
                this.Refresh();
                return;
            }

            foreach (var node in this.children)
            {
                node.Refresh(paths);
            }
        }

        /// <summary>
        /// Updates the nodes in place so that the containers of the nodes kept, and so their
        /// expanded and selected state, stay: nodes gone are removed, new ones inserted in order,
        /// and the kept ones take the new item and read their children again.
        /// </summary>
        internal static void Merge(ObservableCollection<MutexTreeNode> nodes, MutexItem[] items)
        {
            foreach (var node in nodes.Where(node => !items.Any(item => node.IsSame(item))).ToList())
            {
                nodes.Remove(node);
            }

            for (int index = 0; index < items.Length; index++)
            {
                var node = nodes.FirstOrDefault(n => n.IsSame(items[index]));
                if (node == null)
                {
                    nodes.Insert(index, new MutexTreeNode(items[index]));
                }
                else
                {
                    node.Item = items[index];
                    node.RaisePropertyChanged("Label");
                    node.Refresh();
                }
            }
        }

        private bool IsSame(MutexItem item)
        {
            return item.IsRecycle == this.Item.IsRecycle && PathIO.Equal(item.ServerPath, this.Item.ServerPath);
        }
    }
}
