using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex.Panel
{
    /// <summary>
    /// MutexTreePanel.xaml の相互作用ロジック
    /// </summary>
    public partial class MutexTreePanel : UserControl
    {
        public MutexTreePanel()
        {
            InitializeComponent();

            this.DataContext = new MutexTreePanelModel();
        }

        /// <summary>
        /// 選択中のフォルダー
        /// </summary>
        public MutexItem SelectItem
        {
            get { return (this.TreeView.SelectedItem as MutexTreeNode)?.Item; }
        }

        /// <summary>
        /// The managed roots are read once, when the panel is first shown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var viewmodel = this.DataContext as MutexTreePanelModel;
            if (viewmodel != null && !viewmodel.IsLoad)
            {
                viewmodel.Load();
            }
        }

        /// <summary>
        /// 選択したフォルダーをリストに表示する
        /// </summary>
        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var node = e.NewValue as MutexTreeNode;
            if (node == null) return;

            this.ShowListTab(node.Item);
        }

        private void ShowListTab(MutexItem item)
        {
            var window = Window.GetWindow(this) as MutexWindow;
            if (window == null) return;

            try
            {
                Utility.SetCursor(this, Cursors.Wait);

                window.ShowListTab(item);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(window, ex.Message);
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }

        /// <summary>
        /// 指定のフォルダーまで展開する
        /// </summary>
        /// <param name="select">Trueなら選択してリストに表示する</param>
        public void Expand(string path, bool select)
        {
            this.Expand(this.TreeView, path, select);
        }

        /// <summary>
        /// Walks down one level at a time, expanding the node that holds the path; each expanded
        /// item is laid out so its children have containers. The recycle bin shares its root's
        /// path, so it is skipped.
        /// </summary>
        private bool Expand(ItemsControl parent, string path, bool select)
        {
            for (int i = 0; i < parent.Items.Count; i++)
            {
                var node = parent.Items[i] as MutexTreeNode;
                if (node == null || node.Item.IsRecycle) continue;
                var item = parent.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (item == null) continue;

                if (PathIO.Equal(path, node.Item.ServerPath))
                {
                    item.BringIntoView();
                    if (select)
                    {
                        // Selecting the node already selected raises no event, so the list is
                        // shown here.
                        if (item.IsSelected)
                            this.ShowListTab(node.Item);
                        else
                            item.IsSelected = true;
                    }
                    return true;
                }
                else if (PathIO.IsSubFolder(node.Item.ServerPath, path))
                {
                    item.IsExpanded = true;
                    item.UpdateLayout();
                    return this.Expand(item, path, select);
                }
            }
            return false;
        }

        /// <summary>
        /// 管理フォルダーとフォルダーを読み直す
        /// </summary>
        public void Refresh()
        {
            var viewmodel = this.DataContext as MutexTreePanelModel;
            if (viewmodel == null) return;

            viewmodel.Load();
        }

        /// <summary>
        /// 指定のフォルダーを読み直す
        /// </summary>
        public void Refresh(Dictionary<string, string> folders)
        {
            var viewmodel = this.DataContext as MutexTreePanelModel;
            if (viewmodel == null) return;

            viewmodel.Refresh(folders.Values);
        }
    }
}
