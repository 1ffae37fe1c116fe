/*
 * Hosts the folder management tree and its include and exclude lists, and picks the view model
 * from the control's Tag when it loads. Every TreeNode records itself in TreeNodes by path, which
 * lets a checkbox change find the nodes related to it. Checking a box refreshes IsChecked on
 * related nodes and rebinds both lists, with a flag that guards against re-entry. Double-clicking
 * a list entry walks the tree down to that folder, expanding each ancestor on the way, and selects
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Shapes;
using ObmeLix.Common;

namespace ObmeLix.UI.Directory
{
    /// <summary>
    /// Interaction logic for ManagementView.xaml
    /// </summary>
    public partial class ManagementView : UserControl
    {
        /// <summary>
        /// True while a checkbox change is being passed on to other nodes; CheckBox_Checked does
        /// nothing while it is set.
        /// </summary>
        private bool updating = false;

        // パスをキーとするツリーノードの辞書
        public Dictionary<string, TreeNode> TreeNodes = new Dictionary<string, TreeNode>(StringComparer.OrdinalIgnoreCase);

        public ManagementView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Load();
        }

        public void Load()
        {
            // Tag "History" or "Search" picks the view model; an empty or unknown tag leaves
            // DataContext as it was.
            if (!string.IsNullOrEmpty(Tag as string))
            {
                switch (this.Tag.ToString())
                {
                    case "History": this.DataContext = new HistoryManageViewModel(this); break;
                    case "Search": this.DataContext = new SearchManageViewModel(this); break;
                    default: break;
                }
            }
        }

        public bool Save()
        {
            // Returns false when no management view model is bound, for example before Load runs
            // or when the Tag is unknown.
            return (DataContext is ManagementViewModel mgrview) ? mgrview.Save() : false;
        }

        public bool Expand(string dirpath) { return Expand(TreeView, dirpath); }

        private bool Expand(ItemsControl parent, string dirpath)
        {
            if (parent == null) { return false; }
            // Child containers exist only after the generator has run, so before that the search
            // stops here.
            if (parent.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated) { return false; }

            for (int i = 0; i < parent.Items.Count; i++)
            {
                TreeNode node = parent.Items[i] as TreeNode;
                if (node == null) { continue; }
                TreeViewItem item = parent.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (item == null) { continue; }
                // At each level only the first child that is the target or one of its ancestors is
                // followed. For example, for C:\A\B the node C:\ is expanded, then C:\A, and then
                // C:\A\B is selected.
                if (PathIO.Equal(dirpath, node.Path))
                {
                    item.BringIntoView();
                    item.IsSelected = true;
                    // Focus is deferred to background priority so that it runs after the selection
                    // and scrolling have been processed.
                    TreeView.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => TreeView.Focus()));
                    return true;
                }
                else if (PathIO.IsSubFolder(node.Path, dirpath))
                {
                    item.IsExpanded = true;
                    // Expanding the item and updating its layout generates the child containers
                    // now, so the recursive call finds them ready.
                    item.UpdateLayout();
                    return Expand(item, dirpath);
                }
            }
            return false;
        }

        private void UpdateListTarget(ItemsControl parent)
        {
            if (parent == null) { return; }

            // Re-reading the ItemsSource binding makes the list query Includes or Excludes again,
            // and each read returns a new filtered sequence.
            BindingExpression be = parent.GetBindingExpression(ItemsControl.ItemsSourceProperty);
            if (be != null)
            {
                be.UpdateTarget();
            }
        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = e.Source as ListViewItem;
            if (item == null) { return; }
            if (!(item.DataContext is ListItem data)) { return; }

            try
            {
                Utility.SetCursor(null, Cursors.Wait);
                Expand(TreeView, data.Path);
            }
            finally
            {
                Utility.SetCursor(null, null);
            }
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chkBox = sender as CheckBox;
            if (chkBox == null) { return; }
            ContentPresenter pnt = chkBox.TemplatedParent as ContentPresenter;
            if (pnt == null) { return; }
            TreeNode node = pnt.Content as TreeNode;
            if (node == null) { return; }
            // A nested call during the refresh leaves the guard to the outer call.
            if (updating) { return; }

            try
            {
                if (!updating)
                {
                    updating = true;
                    node.UpdateCheckBox();
                    UpdateListTarget(IncludeView);
                    UpdateListTarget(ExcludeView);
                }
            }
            finally
            {
                updating = false;
            }
        }


    }
}
