/*
 * A COM-visible WinForms control that shows shared folders as a tree that loads its subfolders on
 * demand, and lists the files of the selected folder or of a full-text search. Its context menus
 * send commands to the SwAddin set through the SwAddin property. Load reads settings from XML
 * files and then fetches the root folders off the UI thread. Every list update goes through
 * FileListView_Refresh. It fills rows from the FidManager cache straight away, then starts a
 * BackgroundWorker that pushes fresh icons and property values back through ProgressChanged. A
 * non-null searchResultDirs means the list is showing search results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObmeLix.Common;
using ObmeLix.Setting;

namespace TLSWAddin
{
    [ComVisible(true)]
    [ProgId("ZallevelObmeLix.SWTaskPane")]
    public partial class TLTaskPanel : UserControl
    {
        /// <summary>
        /// Host add-in that receives commands and status messages. It stays null until the SwAddin
        /// setter runs, so most handlers return early or skip the status bar while it is null.
        /// </summary>
        private SwAddin swAddin;
        private ContextMenuStrip FileContextMenu;
        private ToolStripMenuItem menuItem_Checkout;
        private ToolStripMenuItem menuItem_Checkin;
        private ToolStripMenuItem menuItem_Cancel;
        private ToolStripMenuItem menuItem_View;
        private ToolStripMenuItem menuItem_Edit;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem menuItem_Server;
        private ToolStripMenuItem menuItem_Local;
        private ToolStripSeparator toolStripSeparator2;
        private ContextMenuStrip FolderContextMenu;
        private ToolStripMenuItem menuItem_FolderRefresh;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem menuItem_FolderShare;
        private ToolStripMenuItem menuItem_FolderLocal;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem menuItem_FolderDownload;
        private ToolStripMenuItem menuItem_FolderCheckout;
        private ToolStripMenuItem menuItem_FolderCheckin;
        private ToolStripMenuItem menuItem_FolderCancel;
        private ToolStripMenuItem menuItem_DisplayFormat;
        private ToolStripMenuItem menuItem_ExtraLargeIcon;
        private ToolStripMenuItem menuItem_LargeIcon;
        private ToolStripMenuItem menuItem_MediumIcon;
        private ToolStripMenuItem menuItem_SmallIcon;
        private ToolStripMenuItem menuItem_Download;
        private ToolStripMenuItem menuItem_Details;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem menuItem_FolderDelete;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem menuItem_History;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem menuItem_Delete;
        private ToolStripMenuItem menuItem_Refresh;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem menuItem_FileManager;
        private ToolStripMenuItem menuItem_FolderFileManger;
        private ToolStripSeparator toolStripSeparator10;
        private TableLayoutPanel tableLayoutPanel1;
        private SplitContainer splitContainer1;
        /// <summary>
        /// Lower pane that shows files, either in detail rows or as thumbnails. Several handlers
        /// lock on it while they read or rebuild its items.
        /// </summary>
        private DoubleBufferListView FileListView;
        /// <summary>
        /// Upper pane that shows folders. Each node's Tag holds a TreeNodeData that supplies its
        /// paths, its child folders and its file list.
        /// </summary>
        private DoubleBufferTreeView treeView;
        private TableLayoutPanel tableLayoutPanel2;
        private TextBox SearchTextBox;
        private Button AllTextSearchButton;
        private Button SearchTextBoxClearButton;
        private ComboBox SearchArrangeComboBox;

        /// <summary>
        /// Returns the live list rather than a copy, so callers see reorders and width changes as
        /// they happen.
        /// </summary>
        public List<ColumnHeaderInfo> HeadersInfo
        {
            get { return headersInfo; }
        }

        public DisplayMode DisplayMode
        {
            get { return displayMode; }
        }

        public string[] SearchResultDirs
        {
            get
            {
                // Caps what callers see at SearchResultLimitCount. For example, 250 stored results
                // with a limit of 100 return a new array of the first 100. The stored array itself
                // is never trimmed.
                if (searchResultDirs != null && searchResultDirs.Length > SearchResultLimitCount)
                {
                    try
                    {
                        string[] limited = new string[SearchResultLimitCount];
                        Array.Copy(searchResultDirs, limited, SearchResultLimitCount);
                        return limited;
                    }
                    catch
                    {
                        return searchResultDirs;
                    }
                }
                return searchResultDirs;
            }
            // The setter stores the full, uncapped array. Setting null leaves search mode, and the
            // next refresh then uses the tree's current folder.
            set { searchResultDirs = value; }
        }

        /// <summary>
        /// Image list used by thumbnail views. Its image size is reset each time the thumbnail list
        /// is rebuilt, and index 0 always holds the default file icon.
        /// </summary>
        public ImageList LargeImagelist = new ImageList();
        /// <summary>
        /// Image list used by the detail view. It is rebuilt like LargeImagelist, with the default
        /// small icon at index 0.
        /// </summary>
        public ImageList SmallImagelist = new ImageList();
        /// <summary>
        /// Stays null until Load builds it from the first column header. It is then attached as the
        /// ListViewItemSorter after each rebuild, and AsyncSearch reads it to choose the sort order
        /// on the server.
        /// </summary>
        public ListViewItemComparer FileListViewItemSort = null;

        /// <summary>
        /// Workers are added when they start and removed in their RunWorkerCompleted handlers.
        /// CancelAsync signals every worker still listed here.
        /// </summary>
        private List<BackgroundWorker> bgWorkers = new List<BackgroundWorker>();
        private List<ColumnHeaderInfo> headersInfo = new List<ColumnHeaderInfo>();
        private DisplayMode displayMode = default(DisplayMode);
        /// <summary>
        /// Cleared by KeyPress for any character other than Enter and reset after each KeyUp.
        /// Together these decide whether Enter starts a search.
        /// </summary>
        private bool IsEnableEnterKey = true;
        /// <summary>
        /// Holds the full search results. It is non-null only between a successful search and the
        /// next clear, tree selection or search.
        /// </summary>
        private string[] searchResultDirs = null;
        private IContainer components = null;

        public TLTaskPanel()
        {
            InitializeComponent();
        }

        ~TLTaskPanel()
        {
        }

        /// <summary>
        /// Write-only. The control never creates its add-in, so the host must set this before the
        /// commands can do anything.
        /// </summary>
        internal SwAddin SwAddin
        {
            set { swAddin = value; }
        }

        /// <summary>
        /// Number of files above which a thumbnail mode falls back to the detail table. Load sets
        /// it from the system setting IndexThumbnailCount.
        /// </summary>
        public uint ThumnailLimitCount { get; private set; }

        /// <summary>
        /// Number of search results exposed through SearchResultDirs. Load sets it from the system
        /// setting IndexSearchCount.
        /// </summary>
        public uint SearchResultLimitCount { get; private set; }

        private void TLTaskPanel_Load(object sender, EventArgs e)
        {
            try
            {
                // Load stops at the first setting it cannot read. The tree is then never filled,
                // because AsyncLoadRootFolders is only reached at the end.
                if (!LoadColumnHeaderSetting())
                {
                    Error.Show((System.Windows.DependencyObject)null, null, null);
                    return;
                }
                // The persisted display mode decides whether the first list is drawn as thumbnails
                // or as detail rows.
                displayMode = RegSettingData.MutexSWDisplayMode;
                // Safe to index because LoadColumnHeaderSetting only succeeds with at least one
                // header. The first column is the initial sort key.
                FileListViewItemSort = new ListViewItemComparer(SystemProperty.GetProperty(headersInfo[0].CanonicalName));

                List<SystemPropertyItem> properties = new List<SystemPropertyItem>();
                // This generic entry is always first in the search-property combo box. Index 0 is
                // the fallback when the saved property is not found.
                properties.Add(SystemProperty.GetProperty("System.Generic.String"));

                object propertyNames;
                if (!LoadUserSetting("CanonicalPropertyNameList", out propertyNames))
                {
                    Error.Show((System.Windows.DependencyObject)null, null, null);
                    return;
                }
                object searchCount;
                if (!LoadSystemSetting("IndexSearchCount", out searchCount))
                {
                    Error.Show((System.Windows.DependencyObject)null, null, null);
                    return;
                }
                // Convert.ToUInt32 throws on a negative or non-numeric value. The exception is
                // caught below and logged, which aborts the rest of Load.
                SearchResultLimitCount = Convert.ToUInt32(searchCount);
                object thumbnailCount;
                if (!LoadSystemSetting("IndexThumbnailCount", out thumbnailCount))
                {
                    Error.Show((System.Windows.DependencyObject)null, null, null);
                    return;
                }
                ThumnailLimitCount = Convert.ToUInt32(thumbnailCount);

                // CanonicalPropertyNameList adds extra search properties only when it is a string
                // array. Names that SystemProperty cannot resolve are skipped.
                string[] names = propertyNames as string[];
                if (names != null)
                {
                    int maxLength = 0;
                    foreach (string name in names)
                    {
                        SystemPropertyItem property = SystemProperty.GetProperty(name);
                        if (property == null)
                        {
                            continue;
                        }
                        maxLength = Math.Max(maxLength, property.DisplayName.Length);
                        properties.Add(property);
                    }
                    // The drop-down width is the font size multiplied by the longest display name.
                    // For example, a 9-point font and a 20-character name give 180 pixels.
                    SearchArrangeComboBox.DropDownWidth = (int)(SearchArrangeComboBox.Font.Size * maxLength);
                }
                // Items are cleared first so that calling Load again, as FolderContextMenu_Opening
                // does, does not add duplicates.
                SearchArrangeComboBox.Items.Clear();
                SearchArrangeComboBox.Items.AddRange(properties.ToArray());
                SearchArrangeComboBox.DisplayMember = "DisplayName";
                string searchPropertyName = RegSettingData.SearchPropertyNameForSWAddin;
                // The saved property is matched by exact canonical name. A name that is no longer
                // present gives -1, and the next line turns that into index 0.
                int selectedIndex = properties.Select(item => item.CanonicalName).ToList().IndexOf(searchPropertyName);
                SearchArrangeComboBox.SelectedIndex = selectedIndex < 0 ? 0 : selectedIndex;
                // Started last, without awaiting, so Load returns while the root folders are still
                // being fetched.
                AsyncLoadRootFolders();
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        public void CancelAsync(bool wait)
        {
            // Cancellation is cooperative. Each worker sees CancellationPending inside its loop
            // and stops at the next check.
            bgWorkers.ForEach(bgw => bgw.CancelAsync());
            if (wait)
            {
                // With wait set, this blocks through Utility.WaitEvents until no listed worker is
                // busy, passing 60 as the limit. The list builders call it this way before
                // starting a new worker.
                Utility.WaitEvents(() => bgWorkers.Any(bgw => bgw.IsBusy), 60);
            }
        }

        public void SaveSetting()
        {
            // Stores the chosen search property only when one is selected, then writes the current
            // column order and widths back to the column settings file.
            SystemPropertyItem property = SearchArrangeComboBox.SelectedItem as SystemPropertyItem;
            if (property != null)
            {
                RegSettingData.SearchPropertyNameForSWAddin = property.CanonicalName;
            }
            SaveColumnHeaderSetting();
        }

        public void Call_PanelRefresh(string[] resultspaths)
        {
            // In search mode the panel keeps the stored results and only re-reads the paths that
            // were acted on. Otherwise it rebuilds the selected node's subfolders before
            // refreshing the file list.
            if (SearchResultDirs != null)
            {
                FileListView_Refresh(SearchResultDirs, resultspaths);
                return;
            }
            // Without a selected node nothing is refreshed. The paths in resultspaths are then not
            // re-read either.
            TreeNode node = treeView.SelectedNode;
            if (node == null) return;
            TreeNode_Refresh(node);
            TreeNodeData data = node.Tag as TreeNodeData;
            if (data == null) return;
            // The paths that were acted on are passed as forcepaths. The worker then updates these
            // cache entries even though their rows already exist.
            string[] files = data.GetFileList(true);
            FileListView_Refresh(files, resultspaths);
        }

        /// <summary>
        /// Enter starts a search only if no KeyPress other than Enter's own arrived since the
        /// previous KeyUp. This handler is also wired to the panel's own KeyUp.
        /// </summary>
        private void SearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                if (IsEnableEnterKey && e.KeyCode == Keys.Return)
                {
                    AllTextSearch();
                    e.Handled = true;
                }
            }
            finally
            {
                // Reset in finally, so each KeyUp, handled or not, re-arms Enter for the next key
                // press.
                IsEnableEnterKey = true;
            }
        }

        /// <summary>
        /// Any character typed into the box, other than Enter itself, blocks the next KeyUp from
        /// searching.
        /// </summary>
        private void SearchTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter arrives as the character (char)Keys.Return, which is 13. This stops an Enter
            // that is still being composed, such as one confirming IME input, from also starting a
            // search.
            if (e.KeyChar != (char)Keys.Return) IsEnableEnterKey = false;
        }

        private void AllSearchButton_Click(object sender, EventArgs e)
        {
            AllTextSearch();
        }

        private void SearchTextBoxClearButton_Click(object sender, EventArgs e)
        {
            // Returns to the folder list. Clearing the items first forces the detail or thumbnail
            // builder to rebuild its rows instead of seeing an unchanged list.
            FileListView.Clear();
            SearchTextBox.Text = string.Empty;
            SearchResultDirs = null;
            ClearStatusBar();
            // Passes no wait, so a worker that is still running may finish after the clear. Its
            // progress only updates rows whose keys still match.
            CancelAsync(false);
            TreeNodeData data = GetSelectedTreeNodeData();
            if (data != null)
            {
                // Passes false to GetFileList, unlike the other refresh paths, which pass true.
                FileListView_Refresh(data.GetFileList(false), null);
            }
        }

        private void AllTextSearch()
        {
            try
            {
                // Earlier status text and running workers are cleared before a new search, so
                // stale results are not mixed in.
                ClearStatusBar();
                CancelAsync(false);
                string key = SearchTextBox.Text;
                if (string.IsNullOrEmpty(key))
                {
                    // An empty search box acts like the clear button, returning to the selected
                    // folder's list.
                    SearchTextBoxClearButton.PerformClick();
                    return;
                }
                List<TreeNodeData> targets = new List<TreeNodeData>();
                List<string> folders = new List<string>();
                TreeNodeData selected = GetSelectedTreeNodeData();
                // With no folder selected, the search covers every root node. Otherwise it covers
                // only the selected folder.
                if (selected == null)
                {
                    TreeNodeCollection nodes = treeView.Nodes;
                    if (nodes != null && nodes.Count > 0)
                    {
                        foreach (TreeNode node in nodes)
                        {
                            TreeNodeData data = node.Tag as TreeNodeData;
                            if (data != null) targets.Add(data);
                        }
                    }
                }
                else
                {
                    targets.Add(selected);
                }
                SystemPropertyItem property = SearchArrangeComboBox.SelectedItem as SystemPropertyItem;
                // Each target contributes both its server path and its local path. One root
                // therefore sends two folders to the search.
                foreach (TreeNodeData data in targets)
                {
                    folders.Add(data.ServerPath);
                    folders.Add(data.LocalPath);
                }
                // The canonical name comes from the selected combo-box item. Load always selects
                // an index, so some item is selected from then on.
                AsyncSearch(folders.ToArray(), property.CanonicalName, key);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        public async void AsyncSearch(string[] folders, string canonicalname, string key)
        {
            try
            {
                // The wait cursor is restored in finally, even when the search object is missing
                // or the search throws.
                this.Cursor = Cursors.WaitCursor;
                string[] filelist = null;
                bool ret = false;
                // The search runs on the thread pool. After the await, execution continues on the
                // UI thread, which makes the list updates below safe to perform.
                await Task.Run(() =>
                {
                    object result = null;
                    // A missing search object ends the task with ret still false, so nothing below
                    // the await changes the list.
                    TLSWSearchLib.ITLSWSearch search = TLSWAddin.SwAddin.GetTLSWSearch();
                    if (search == null) return;
                    string sortName = string.Empty;
                    bool ascending = true;
                    // The server sorts results by the list's current sort column and direction.
                    // When the comparer has no column, the first header's canonical name is used.
                    if (FileListViewItemSort != null)
                    {
                        SystemPropertyItem sortProperty = FileListViewItemSort.GetProperty();
                        ascending = FileListViewItemSort.isAscending();
                        sortName = sortProperty != null ? sortProperty.CanonicalName : headersInfo[0].CanonicalName;
                    }
                    search.Search(folders, key, canonicalname, sortName, ascending, out result, out ret);
                    if (ret && result != null)
                    {
                        filelist = result as string[];
                    }
                });
                // A failed or empty search leaves the current list and search state unchanged.
                if (ret && filelist != null)
                {
                    SearchResultDirs = filelist;
                    FileListView_Refresh(SearchResultDirs, null);
                    int count = filelist.Length;
                    // The count compares against the uncapped length. For example, 500 hits with a
                    // limit of 100 report that only 100 are shown, while 40 hits report 40.
                    string msg = count > SearchResultLimitCount
                        ? string.Format("検索結果が多い為、{0}件のみ表示しました。", SearchResultLimitCount)
                        : string.Format("検索結果 : {0}件", filelist.Length);
                    if (swAddin != null)
                    {
                        // The message about switching to the detail table is added only when a
                        // thumbnail mode is selected and the shown, capped list exceeds
                        // ThumnailLimitCount, matching the fallback in FileListView_Refresh.
                        msg += displayMode != DisplayMode.eDetail && Math.Min(count, SearchResultLimitCount) > ThumnailLimitCount ? "\u3000ファイル数が多い為、サムネイル表示から詳細表示に切り替わりました。" : "";
                        swAddin.SetStatusMessage(msg, false);
                    }
                }
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void CreateTreeImagelist()
        {
            try
            {
                ImageList images = new ImageList();
                // Tree icons use the detail-size image, which matches the 16-pixel resources drawn
                // below.
                images.ImageSize = GetImageSize(DisplayMode.eDetail);
                images.ColorDepth = ColorDepth.Depth32Bit;
                Image rootImage = Properties.Resources.networkfolder16;
                // ImageKey values on tree nodes are looked up by these names. Each node takes its
                // key from TreeNodeData.DataKey, so those values must be one of these names for an
                // icon to show.
                images.Images.Add("root", DefaultFolderIcons(rootImage, OverlayType.eNone));
                images.Images.Add("warningroot", DefaultFolderIcons(rootImage, OverlayType.eWarning));
                images.Images.Add("refreshroot", DefaultFolderIcons(rootImage, OverlayType.eRefresh));
                images.Images.Add("checkoutroot", DefaultFolderIcons(rootImage, OverlayType.eSelfCheckout));
                images.Images.Add("othercheckroot", DefaultFolderIcons(rootImage, OverlayType.eOtherCheckout));
                images.Images.Add("readonlyroot", DefaultFolderIcons(rootImage, OverlayType.eReadonly));
                // Folder variants include a plus overlay, which the root variants do not have.
                Image folderImage = Properties.Resources.generic_folder16;
                images.Images.Add("folder", DefaultFolderIcons(folderImage, OverlayType.eNone));
                images.Images.Add("plusfolder", DefaultFolderIcons(folderImage, OverlayType.ePlus));
                images.Images.Add("warningfolder", DefaultFolderIcons(folderImage, OverlayType.eWarning));
                images.Images.Add("checkoutfolder", DefaultFolderIcons(folderImage, OverlayType.eSelfCheckout));
                images.Images.Add("refreshfolder", DefaultFolderIcons(folderImage, OverlayType.eRefresh));
                images.Images.Add("othercheckfolder", DefaultFolderIcons(folderImage, OverlayType.eOtherCheckout));
                images.Images.Add("readonlyfolder", DefaultFolderIcons(folderImage, OverlayType.eReadonly));
                // Replaces any previous list. This runs every time the roots load successfully.
                treeView.ImageList = images;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private void treeView_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            try
            {
                // Expansion is refused when the mutex check fails or the add-in is not set yet,
                // since the null result is treated as false.
                if (!(swAddin?.CheckEnableMutex() ?? false))
                {
                    e.Cancel = true;
                    return;
                }
                TreeNode node = e.Node;
                if (node == null)
                {
                    e.Cancel = true;
                    return;
                }
                TreeNodeData data = node.Tag as TreeNodeData;
                if (data == null)
                {
                    e.Cancel = true;
                    return;
                }
                // Removes the empty placeholder child that AddTreeNode adds, along with any
                // children from an earlier expand. Subfolders are fetched again on every expand.
                node.Nodes?.Clear();
                // A null folder list cancels the expand. An empty array allows it but leaves the
                // node with no children.
                TreeNodeData[] folders = data.GetFolderList(true);
                if (folders == null)
                {
                    e.Cancel = true;
                    return;
                }
                foreach (TreeNodeData folder in folders)
                {
                    AddTreeNode(node.Nodes, folder);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private void treeView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right-click selects the node under the pointer, so the folder menu acts on
                // that node rather than on the previous selection. Clicking empty space clears the
                // selection.
                treeView.SelectedNode = treeView.GetNodeAt(e.X, e.Y);
            }
        }

        private void treeView_MouseMove(object sender, MouseEventArgs e)
        {
            TreeView view = sender as TreeView;
            if (view == null) return;
            // Focus moves to the tree while the pointer is over it only if a node is selected and
            // the file list holds focus. FileListView_MouseMove does the reverse.
            if (!view.Focused && view.SelectedNode != null && FileListView.Focused)
            {
                view.Focus();
            }
        }

        private void TreeNode_RefreshFolderImage(TreeNode node)
        {
            try
            {
                if (node == null) return;
                // Recursing to the parent first refreshes the ancestors from the root downwards
                // before this node. A change in a subfolder can therefore update the icons of its
                // parents.
                if (node.Parent != null)
                {
                    TreeNode_RefreshFolderImage(node.Parent);
                }
                TreeNodeData data = node.Tag as TreeNodeData;
                if (data == null) return;
                // The overlay type is recomputed first, so DataKey then names the matching icon
                // from CreateTreeImagelist.
                data.RefreshOverlayIconType();
                node.ImageKey = data.DataKey;
                node.SelectedImageKey = data.DataKey;
                node.Tag = data;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private void TreeNode_Refresh(TreeNode node)
        {
            try
            {
                // The early returns below still run finally, so the layout is always resumed and
                // the cursor restored.
                Cursor.Current = Cursors.WaitCursor;
                treeView.SuspendLayout();
                if (node == null) return;
                TreeNode_RefreshFolderImage(node);
                TreeNodeData data = node.Tag as TreeNodeData;
                if (data == null) return;
                TreeNodeData[] folders = data.GetFolderList(true);
                if (folders == null) return;
                // Children are cleared only after a non-null folder list has been obtained. A
                // failed fetch therefore keeps the old children.
                node.Nodes.Clear();
                foreach (TreeNodeData folder in folders)
                {
                    if (folder == null)
                    {
                        continue;
                    }
                    AddTreeNode(node.Nodes, folder);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
            finally
            {
                treeView.ResumeLayout();
                treeView.Refresh();
                Cursor.Current = Cursors.Default;
            }
        }

        private void ClearStatusBar()
        {
            if (swAddin != null)
            {
                swAddin.SetStatusMessage(string.Empty, false);
            }
        }

        private void treeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Runs before the new node becomes selected. Leaving search mode and stopping workers
            // here makes AfterSelect show the folder's files and not the search results.
            ClearStatusBar();
            CancelAsync(false);
            SearchResultDirs = null;
        }

        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                // Selection still happens when the mutex check fails, but the file list is then
                // not refreshed.
                if (!(swAddin?.CheckEnableMutex() ?? false))
                {
                    return;
                }
                TreeNode node = e.Node;
                if (node == null) return;
                ShowSelectedNodeFileList(node);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private async void AsyncLoadRootFolders()
        {
            // These locals are written on the thread pool and read after the await. Only retval
            // decides whether the tree is rebuilt.
            bool retval = false;
            object tmpnames = null;
            object tmpsrvs = null;
            object tmplcls = null;
            try
            {
                await Task.Run(() =>
                {
                    TLServerLib.ITLServer server = TLSWAddin.SwAddin.GetTLServer();
                    if (server == null) return;
                    server.GetRootFolders(out tmpnames, out tmpsrvs, out tmplcls, out retval);
                });
                // When the server call fails or the server object is missing, the tree is left as
                // it was. The display-format checks below are still updated.
                if (retval)
                {
                    // The image list must exist before nodes are added, because each node names
                    // its icon by key.
                    CreateTreeImagelist();
                    string[] names = tmpnames as string[];
                    string[] servers = tmpsrvs as string[];
                    string[] locals = tmplcls as string[];
                    string errorPaths = string.Empty;
                    treeView.Nodes.Clear();
                    for (int i = 0; i < names.Length; i++)
                    {
                        // Roots whose server folder is unreachable are left out of the tree and
                        // collected for one error message.
                        if (!PathIO.ExistsFolder(servers[i]))
                        {
                            // Each unreachable path gets a newline in front of it, so the list
                            // starts on a new line after the message. An empty server path adds
                            // nothing.
                            errorPaths = errorPaths + (string.IsNullOrEmpty(servers[i]) ? string.Empty : Environment.NewLine) + servers[i];
                        }
                        else
                        {
                            AddTreeNode(treeView.Nodes, new TreeRootData(names[i], servers[i], locals[i]));
                        }
                    }
                    if (!string.IsNullOrEmpty(errorPaths))
                    {
                        ObmeLix.Common.Message.ShowError(string.Format("下記の共有フォルダーにアクセスできません。\nエクスプローラーでアクセスできるかご確認ください。{0}", errorPaths));
                    }
                }
                // The display-format entry whose Tag parses to the numeric value of displayMode is
                // checked, and every other entry is unchecked.
                int dispmode = (int)displayMode;
                int count = menuItem_DisplayFormat.DropDownItems.Count;
                for (int index = 0; index < count; index++)
                {
                    ToolStripMenuItem menuitem = menuItem_DisplayFormat.DropDownItems[index] as ToolStripMenuItem;
                    bool isChecked = false;
                    if (menuitem != null && menuitem.Tag != null)
                    {
                        string tagValue = menuitem.Tag as string;
                        int iValue;
                        if (int.TryParse(tagValue, out iValue) && iValue == dispmode)
                        {
                            isChecked = true;
                        }
                    }
                    menuitem.Checked = isChecked;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private void AddTreeNode(TreeNodeCollection target, TreeNodeData data)
        {
            try
            {
                // Each node starts with an empty placeholder child, so the tree shows an expand
                // arrow before its subfolders are known. treeView_BeforeExpand replaces the
                // placeholder.
                if (data == null) return;
                TreeNode node = new TreeNode(data.Name);
                node.ImageKey = data.DataKey;
                node.SelectedImageKey = data.DataKey;
                node.Tag = data;
                node.Nodes.Add(new TreeNode());
                target.Add(node);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private TreeNodeData GetSelectedTreeNodeData()
        {
            TreeNode node = treeView.SelectedNode;
            if (node == null) return null;
            return node.Tag as TreeNodeData;
        }

        private void ShowSelectedNodeFileList(TreeNode node)
        {
            if (node == null) return;
            TreeNodeData data = node.Tag as TreeNodeData;
            if (data == null) return;
            // The folder shown is remembered on the list. The display-format and refresh handlers
            // reuse it before they fall back to the tree selection.
            FileListView.Tag = data;
            FileListView_Refresh(data.GetFileList(true), null);
        }

        private void FolderContextMenu_Opening(object sender, CancelEventArgs e)
        {
            if (!(swAddin?.CheckEnableMutex() ?? false))
            {
                e.Cancel = true;
                return;
            }
            TreeNodeData data = GetSelectedTreeNodeData();
            if (data == null)
            {
                // With no folder selected, the whole Load routine runs again, which reloads
                // settings and root folders, and the menu is not shown.
                TLTaskPanel_Load(sender, e);
                e.Cancel = true;
                return;
            }
            string localPath = data.LocalPath;
            string serverPath = data.ServerPath;
            // An empty path counts as missing, so no existence check is made for it.
            bool existsLocal = !string.IsNullOrEmpty(localPath) && PathIO.ExistsFolder(localPath);
            bool existsServer = !string.IsNullOrEmpty(serverPath) && PathIO.ExistsFolder(serverPath);
            // Read-only folders disable checkout, checkin, cancel and delete, but still allow
            // download.
            bool isReadOnly = data.OverlayIconType == OverlayType.eReadonly;
            bool isRoot = data.dataType == MutexItemData.eDataType.eRoot;
            menuItem_FolderShare.Enabled = existsServer;
            menuItem_FolderDownload.Enabled = existsServer;
            menuItem_FolderCheckout.Enabled = existsServer && !isReadOnly;
            menuItem_FolderCheckin.Enabled = existsLocal && !isReadOnly;
            menuItem_FolderCancel.Enabled = existsServer && existsLocal && !isReadOnly;
            // Root folders can never be deleted from this menu, whatever their state.
            menuItem_FolderDelete.Enabled = !isRoot && !isReadOnly;
            // The share item is shown only for folders with IsUsedFTP set. It is enabled only when
            // the server folder exists.
            menuItem_FolderShare.Visible = data.IsUsedFTP;
        }

        private void menuItem_FolderFileManger_Click(object sender, EventArgs e)
        {
            if (swAddin == null) return;
            string path = string.Empty;
            TreeNodeData data = GetSelectedTreeNodeData();
            if (data != null)
            {
                path = data.ServerPath;
                // The server path is preferred, and the local path is used when the server path is
                // empty. With no folder selected, an empty path is passed.
                if (string.IsNullOrEmpty(path)) path = data.LocalPath;
            }
            swAddin.FileManager(path);
        }

        private void menuItem_FolderRefresh_Click(object sender, EventArgs e)
        {
            // The selected node's subfolders are rebuilt, but the file list is not refreshed.
            if (treeView.SelectedNode == null) return;
            TreeNode node = treeView.SelectedNode;
            if (node == null) return;
            TreeNode_Refresh(node);
            treeView.Refresh();
        }

        private void menuItem_FolderServer_Click(object sender, EventArgs e)
        {
            Folder_OpenShareFolder();
        }

        private void Folder_OpenShareFolder()
        {
            TreeNodeData data = GetSelectedTreeNodeData();
            if (data == null) return;
            // Only folder data with a reachable server path opens. Anything else is ignored
            // without a message.
            if (!data.IsFolder) return;
            string path = data.ServerPath;
            if (!string.IsNullOrEmpty(path) && PathIO.ExistsFolder(path))
            {
                Utility.OpenFolder(path);
            }
        }

        private void menuItem_FolderLocal_Click(object sender, EventArgs e)
        {
            Folder_OpenLocalFolder();
        }

        private void Folder_OpenLocalFolder()
        {
            TreeNodeData data = GetSelectedTreeNodeData();
            if (data == null) return;
            string path = data.LocalPath;
            // A missing local working folder is created before it is opened, so this always opens
            // something.
            if (!PathIO.ExistsFolder(path))
            {
                PathIO.CreateDirectory(path);
            }
            Utility.OpenFolder(path);
        }

        private void menuItem_FolderDownload_Click(object sender, EventArgs e)
        {
            Folder_Download();
        }

        private void Folder_Download()
        {
            if (swAddin == null) return;
            TreeNode node = treeView.SelectedNode;
            if (node == null) return;
            TreeNodeData data = node.Tag as TreeNodeData;
            if (data == null) return;
            // The whole folder's server path is sent as one entry. On success the node's
            // subfolders and its file list are both refreshed.
            if (swAddin.DownloadCommand(new string[] { data.ServerPath }, false))
            {
                TreeNode_Refresh(node);
                ShowSelectedNodeFileList(node);
            }
        }

        private void menuItem_FolderCheckout_Click(object sender, EventArgs e)
        {
            if (swAddin == null) return;
            Folder_Checkout();
        }

        private void Folder_Checkout()
        {
            TreeNode node = treeView.SelectedNode;
            if (node == null) return;
            TreeNodeData data = node.Tag as TreeNodeData;
            if (data == null) return;
            // Only the menu handler checks swAddin for null. This method relies on that caller
            // check.
            if (swAddin.CheckoutCommand(new string[] { data.ServerPath }))
            {
                TreeNode_Refresh(node);
                ShowSelectedNodeFileList(node);
            }
        }

        private void menuItem_FolderCheckin_Click(object sender, EventArgs e)
        {
            Folder_Checkin();
        }

        private void Folder_Checkin()
        {
            if (swAddin == null) return;
            TreeNode node = treeView.SelectedNode;
            if (node == null) return;
            TreeNodeData data = GetSelectedTreeNodeData();
            if (data == null) return;
            // Checkin sends the local path, while download, checkout and cancel send the server
            // path.
            if (swAddin.CheckinCommand(new string[] { data.LocalPath }))
            {
                TreeNode_Refresh(node);
                ShowSelectedNodeFileList(node);
            }
        }

        private void menuItem_FolderCancel_Click(object sender, EventArgs e)
        {
            Folder_Cancel();
        }

        private void Folder_Cancel()
        {
            if (swAddin == null) return;
            TreeNode node = treeView.SelectedNode;
            if (node == null) return;
            TreeNodeData data = node.Tag as TreeNodeData;
            if (data == null) return;
            // After a successful cancel, the node and its file list are reloaded so the overlays
            // show the new state.
            if (swAddin.CancelCommand(new string[] { data.ServerPath }))
            {
                TreeNode_Refresh(node);
                ShowSelectedNodeFileList(node);
            }
        }

        private void menuItem_FolderDelete_Click(object sender, EventArgs e)
        {
            try
            {
                TreeNode node = treeView.SelectedNode;
                if (node == null) return;
                TreeNodeData data = node.Tag as TreeNodeData;
                if (data == null) return;
                string path = data.ServerPath;
                // The server path is used when set, and the local path otherwise.
                if (string.IsNullOrEmpty(path)) path = data.LocalPath;
                if (swAddin.DeleteFolderCommand(path))
                {
                    // After a delete, the parent is refreshed instead of the deleted node, so the
                    // node disappears from its parent's children.
                    TreeNode_Refresh(node.Parent);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private Image DefaultFolderIcons(Image img, OverlayType type)
        {
            // The shared resource image is cloned so that drawing the overlay does not change it
            // for later callers.
            Image result = (Image)img.Clone();
            try
            {
                // The overlay is always taken at the small size and then scaled to 16 by 16
                // pixels.
                Bitmap overlay = Common.UtilityEx.GetOverlayImage(type, DisplayMode.eSmall);
                if (overlay != null)
                {
                    using (Image thumbnail = overlay.GetThumbnailImage(16, 16, null, IntPtr.Zero))
                    using (Graphics graphics = Graphics.FromImage(result))
                    {
                        // The overlay is drawn at the top-left corner and covers the 16 by 16
                        // area.
                        graphics.DrawImage(thumbnail, new Rectangle(0, 0, thumbnail.Width, thumbnail.Height));
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                // On failure the clone is still returned, so the icon list always gets an image
                // for each key.
                return result;
            }
        }

        private void FileListView_MouseMove(object sender, MouseEventArgs e)
        {
            ListView view = sender as ListView;
            if (view == null) return;
            // Focus moves to the list while the pointer is over it, but only when the tree
            // currently holds focus.
            if (!view.Focused && treeView.Focused)
            {
                view.Focus();
            }
        }

        private void FileListView_DoubleClick(object sender, EventArgs e)
        {
            if (swAddin == null) return;
            // Double-click acts only on a single selected row.
            if (!swAddin.CheckEnableMutex()) return;
            FileItemData[] selected = GetSelectedListViewItemData();
            if (selected == null) return;
            if (selected.Length != 1) return;
            FileItemData data = selected[0];
            // A file that exists only locally has no server counterpart. It is opened directly in
            // the host application and does not use the double-click action setting.
            if (string.IsNullOrEmpty(data.ServerPath) && !string.IsNullOrEmpty(data.LocalPath))
            {
                TLSWAddin.SwAddin.OpenDoc(swAddin.SwApp, data.LocalPath);
                return;
            }
            object action;
            // For server files, the user setting DoubleClick_Action chooses between the view
            // command and the edit command. Any other value does nothing.
            if (!LoadUserSetting("DoubleClick_Action", out action))
            {
                Error.Show((System.Windows.DependencyObject)null, null, null);
                return;
            }
            string[] paths = new string[] { data.ServerPath };
            string[] results = null;
            switch ((DoubleClickAction)action)
            {
                case DoubleClickAction.eDownLoad:
                    if (swAddin.ShowCommand(paths, ref results))
                    {
                        // Paths reported by the command are refreshed in the list. When the
                        // command returns none, the requested paths are refreshed instead.
                        Call_PanelRefresh(results ?? paths);
                    }
                    break;
                case DoubleClickAction.eCheckout:
                    if (swAddin.EditCommand(paths, ref results))
                    {
                        Call_PanelRefresh(results ?? paths);
                    }
                    break;
            }
        }

        private void FileListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            try
            {
                // The sorter is given the property stored in the clicked column's Tag.
                // ListView.Sort then reorders the rows with FileListViewItemSort.
                lock (FileListView)
                {
                    SystemPropertyItem property = FileListView.Columns[e.Column].Tag as SystemPropertyItem;
                    FileListViewItemSort.SetColumn(property);
                    FileListView.Sort();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private void FileListView_ColumnReordered(object sender, ColumnReorderedEventArgs e)
        {
            // The ListView's own reorder is cancelled. The new order is applied to headersInfo
            // instead, and the columns are rebuilt from it.
            e.Cancel = true;
            int oldIndex = e.OldDisplayIndex;
            int newIndex = e.NewDisplayIndex;
            // The display indexes are used directly as indexes into headersInfo. For example,
            // moving column 2 to 0 turns [A, B, C] into [C, A, B].
            ColumnHeaderInfo header = new ColumnHeaderInfo(headersInfo[oldIndex]);
            lock (headersInfo)
            {
                headersInfo.RemoveAt(oldIndex);
                headersInfo.Insert(newIndex, header);
            }
            // Clearing the items makes the item count differ, so IsChangedFileList reports a
            // change and the columns are rebuilt in the new order.
            FileListView.Items.Clear();
            // Passing the same array as forcepaths makes the worker refetch every row's properties
            // for the new column order.
            if (SearchResultDirs != null)
            {
                FileListView_Refresh(SearchResultDirs, SearchResultDirs);
                return;
            }
            TreeNode node = treeView.SelectedNode;
            if (node == null) return;
            TreeNodeData data = node.Tag as TreeNodeData;
            if (data == null) return;
            string[] files = data.GetFileList(true);
            FileListView_Refresh(files, files);
        }

        private void FileListView_ColumnWidthChanged(object sender, ColumnWidthChangedEventArgs e)
        {
            if (headersInfo == null) return;
            int index = e.ColumnIndex;
            // Indexes outside headersInfo are ignored. This can happen while columns are being
            // rebuilt.
            if (index >= headersInfo.Count || 0 > index) return;
            ListView view = sender as ListView;
            if (view == null) return;
            // The entry is replaced with one that keeps its name and its first width and adds the
            // list column's current width. SaveSetting later persists it.
            ColumnHeaderInfo header = new ColumnHeaderInfo(headersInfo[index].CanonicalName, headersInfo[index].Width, view.Columns[index].Width);
            lock (headersInfo)
            {
                headersInfo.RemoveAt(index);
                headersInfo.Insert(index, header);
            }
        }

        private ColumnHeader[] GetDetailsColumnHeaders()
        {
            List<ColumnHeader> headers = new List<ColumnHeader>();
            foreach (ColumnHeaderInfo info in headersInfo)
            {
                SystemPropertyItem property = SystemProperty.GetProperty(info.CanonicalName);
                if (property != null)
                {
                    ColumnHeader header = new ColumnHeader();
                    header.Text = property.DisplayName;
                    header.Tag = property;
                    // A stored width of 0 means unset, and the column then gets
                    // Const.DefaultColumnWidthForSW.
                    header.Width = info.WidthForSW == 0 ? Const.DefaultColumnWidthForSW : info.WidthForSW;
                    headers.Add(header);
                }
            }
            return headers.ToArray();
        }

        private bool IsChangedFileList(string[] pathlist)
        {
            List<string> servers = new List<string>();
            List<string> locals = new List<string>();
            List<string> paths = pathlist.ToList();
            lock (FileListView)
            {
                // A different count reports a change at once. The list builders rely on this,
                // since clearing the items before a refresh forces a rebuild.
                if (pathlist.Length != FileListView.Items.Count) return true;
                foreach (ListViewItem item in FileListView.Items)
                {
                    // A row whose key is no longer cached also counts as changed.
                    FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile(item.Tag?.ToString());
                    if (data == null) return true;
                    servers.Add(data.ServerPath);
                    locals.Add(data.LocalPath);
                }
            }
            // Sorting all three lists makes the comparison ignore order. A list that only needs
            // resorting therefore reuses its rows.
            servers.Sort();
            locals.Sort();
            paths.Sort();
            // The list is unchanged if the new paths match either the rows' server paths or their
            // local paths. For example, rows for S1 and S2 with new paths S2 and S1 are unchanged.
            return !paths.SequenceEqual(servers) && !paths.SequenceEqual(locals);
        }

        private void FileListView_RefreshDetailView(string[] filepathdir, string[] forcepaths = null)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // An unchanged list skips the rebuild, but a worker still starts at the end to
                // refresh property values and icons.
                if (IsChangedFileList(filepathdir))
                {
                    lock (FileListView)
                    {
                        FileListView.Items.Clear();
                        // An empty path list leaves the view cleared and returns before any worker
                        // starts.
                        if (filepathdir == null || filepathdir.Length < 1) return;
                        ColumnHeader[] headers = GetDetailsColumnHeaders();
                        FileListView.View = View.Details;
                        FileListView.FullRowSelect = true;
                        FileListView.GridLines = true;
                        FileListView.Columns.Clear();
                        FileListView.Columns.AddRange(headers);
                        // The sorter is detached while rows are added, so the list is not
                        // re-sorted after each insert. It is reattached after each row.
                        FileListView.ListViewItemSorter = null;
                        lock (SmallImagelist)
                        {
                            SmallImagelist.Images.Clear();
                            SmallImagelist.ImageSize = GetImageSize(DisplayMode.eDetail);
                            SmallImagelist.ColorDepth = ColorDepth.Depth32Bit;
                        }
                        // Index 0 is the default small icon. AddImageList falls back to it, and
                        // ReplaceImageList never overwrites it.
                        AddImageList(SmallImagelist, Common.UtilityEx.GetDefaultFileIcon(DisplayMode.eSmall));
                        foreach (string path in filepathdir)
                        {
                            // Paths that are not cached get a FileItemData built from the path
                            // alone, and it is stored in the cache. The worker fills in its
                            // details later.
                            FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile(path);
                            if (data == null)
                            {
                                data = new FileItemData(PathIO.GetName(path), path);
                                TLSWAddin.SwAddin.FidManager.SetCacheFile(path, data);
                            }
                            int imageIndex = AddImageList(SmallImagelist, data.Overlay16);
                            // The row Tag holds DataKey. Later handlers pass it back to
                            // FidManager.FindCacheFile, and some also use it directly as a file
                            // path.
                            ListViewItem item = new ListViewItem(string.Empty, imageIndex) { Tag = data.DataKey, ForeColor = data.TextColor };
                            for (int column = 0; column < FileListView.Columns.Count; column++)
                            {
                                string value = string.Empty;
                                SystemPropertyItem property = FileListView.Columns[column]?.Tag as SystemPropertyItem;
                                if (property != null)
                                {
                                    // File name, date modified and the mutex user come from fields
                                    // already on the cached item. Every other column is read
                                    // through GetPropValue.
                                    if (property.CanonicalName.Equals("System.FileName", StringComparison.OrdinalIgnoreCase))
                                    {
                                        value = data.Name;
                                    }
                                    else if (property.CanonicalName.Equals("System.DateModified", StringComparison.OrdinalIgnoreCase))
                                    {
                                        value = data.DateModified?.ToString();
                                    }
                                    else if (property.CanonicalName.Equals("Zallevel.SearchManager.MutexUser", StringComparison.OrdinalIgnoreCase))
                                    {
                                        value = data.CheckoutUserName;
                                    }
                                    else
                                    {
                                        value = data.GetPropValue(property.CanonicalName);
                                    }
                                }
                                // Column 0 becomes the item text, and each later column is
                                // appended as a sub-item. Sub-item positions therefore match the
                                // column indexes.
                                if (column == 0)
                                {
                                    item.Text = value;
                                }
                                else
                                {
                                    item.SubItems.Add(value);
                                }
                            }
                            FileListView.Items.Add(item);
                            FileListView.SmallImageList = SmallImagelist;
                            FileListView.ListViewItemSorter = FileListViewItemSort;
                        }
                    }
                    // Earlier workers are cancelled and waited for before a new one starts. This
                    // keeps stale progress from writing into the rows just built.
                    CancelAsync(true);
                }
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += GetFileproperty_DoWork;
                worker.ProgressChanged += GetFileproperty_ProgressChanged;
                worker.RunWorkerCompleted += GetFileproperty_RunWorkerCompleted;
                bgWorkers.Add(worker);
                // The worker receives both the displayed paths and the forced paths. It merges
                // them and asks the server once for all of them.
                worker.RunWorkerAsync(new BackgroundArgument(filepathdir, forcepaths));
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private void FileListView_RefreshThumbnail(string[] filepathdir, DisplayMode format, string[] forcepaths = null)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The thumbnail path follows the same change test and worker pattern as the detail
                // view, but uses LargeImagelist and the overlay size that matches the mode.
                if (IsChangedFileList(filepathdir))
                {
                    lock (FileListView)
                    {
                        FileListView.Items.Clear();
                        if (filepathdir == null || filepathdir.Length < 1) return;
                        FileListView.View = View.LargeIcon;
                        FileListView.ListViewItemSorter = null;
                        lock (LargeImagelist)
                        {
                            LargeImagelist.Images.Clear();
                            LargeImagelist.ImageSize = GetImageSize(format);
                            LargeImagelist.ColorDepth = ColorDepth.Depth32Bit;
                        }
                        List<ListViewItem> items = new List<ListViewItem>();
                        // The default icon at index 0 is sized for the chosen format. It stands in
                        // for items whose image is missing.
                        AddImageList(LargeImagelist, Common.UtilityEx.GetDefaultFileIcon(format));
                        foreach (string path in filepathdir)
                        {
                            FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile(path);
                            if (data == null)
                            {
                                data = new FileItemData(PathIO.GetName(path), path);
                                TLSWAddin.SwAddin.FidManager.SetCacheFile(path, data);
                            }
                            Image image = null;
                            // Each thumbnail mode uses its own overlay size: 256, 96 or 48 pixels,
                            // with 16 as the fallback. GetImageSize must match these.
                            switch (format)
                            {
                                case DisplayMode.eExtraLarge:
                                    image = data.Overlay256;
                                    break;
                                case DisplayMode.eLarge:
                                    image = data.Overlay96;
                                    break;
                                case DisplayMode.eMedium:
                                    image = data.Overlay48;
                                    break;
                                default:
                                    image = data.Overlay16;
                                    break;
                            }
                            int imageIndex = AddImageList(LargeImagelist, image);
                            ListViewItem item = new ListViewItem(data.Name, imageIndex) { Tag = data.DataKey, ForeColor = data.TextColor };
                            items.Add(item);
                        }
                        FileListView.LargeImageList = LargeImagelist;
                        FileListView.Items.AddRange(items.ToArray());
                        // Rows are added in one batch with the sorter detached, so sorting happens
                        // once when it is reattached.
                        FileListView.ListViewItemSorter = FileListViewItemSort;
                    }
                    CancelAsync(true);
                }
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += ThumbnailChange_DoWork;
                worker.ProgressChanged += ThumbnailChange_ProgressChanged;
                worker.RunWorkerCompleted += ThumbnailChange_RunWorkerCompleted;
                bgWorkers.Add(worker);
                worker.RunWorkerAsync(new BackgroundArgument(filepathdir, forcepaths));
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private void FileListView_Refresh(string[] filepathdir, string[] forcepaths = null)
        {
            // A null list is ignored, so callers can pass a missing folder's file list without
            // checking it first.
            if (filepathdir == null) return;
            // Detail mode always uses the table. A thumbnail mode falls back to the table when the
            // count exceeds ThumnailLimitCount. For example, 300 files with a limit of 200 are
            // shown in detail view.
            if (displayMode == DisplayMode.eDetail)
            {
                FileListView_RefreshDetailView(filepathdir, forcepaths);
            }
            else if (filepathdir.Length > ThumnailLimitCount)
            {
                // The fallback does not change displayMode. A later list within the limit is shown
                // as thumbnails again.
                if (swAddin != null)
                {
                    swAddin.SetStatusMessage("ファイル数が多い為、サムネイル表示から詳細表示に切り替わりました。", false);
                }
                FileListView_RefreshDetailView(filepathdir, forcepaths);
            }
            else
            {
                // The current mode is passed in explicitly, so the image size and overlay choice
                // follow it.
                FileListView_RefreshThumbnail(filepathdir, displayMode, forcepaths);
            }
        }

        private FileItemData[] GetSelectedListViewItemData()
        {
            List<FileItemData> result = new List<FileItemData>();
            lock (FileListView)
            {
                foreach (ListViewItem item in FileListView.SelectedItems)
                {
                    // Rows whose key is no longer cached are left out, so the result can be
                    // shorter than the selection.
                    FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile((string)item.Tag);
                    if (data != null) result.Add(data);
                }
            }
            return result.ToArray();
        }

        private Size GetImageSize(DisplayMode format)
        {
            // Only the three large modes have their own size. Small and detail both use
            // Const.SmallViewSize.
            switch (format)
            {
                case DisplayMode.eExtraLarge:
                    return new Size(Const.ExtraLargeViewSize, Const.ExtraLargeViewSize);
                case DisplayMode.eLarge:
                    return new Size(Const.LargeViewSize, Const.LargeViewSize);
                case DisplayMode.eMedium:
                    return new Size(Const.MediumViewSize, Const.MediumViewSize);
                default:
                    return new Size(Const.SmallViewSize, Const.SmallViewSize);
            }
        }

        private void menuItem_View_Click(object sender, EventArgs e)
        {
            if (swAddin == null || swAddin.SwApp == null) return;
            List<string> servers = new List<string>();
            lock (FileListView)
            {
                // Nothing happens without a selection. Unlike download or checkout, view has no
                // folder-level fallback.
                if (FileListView.SelectedItems == null || FileListView.SelectedItems.Count < 1) return;
                foreach (ListViewItem item in FileListView.SelectedItems)
                {
                    FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile((string)item.Tag);
                    if (data != null)
                    {
                        servers.Add(data.ServerPath);
                    }
                }
            }
            string[] results = null;
            // On success the list is refreshed with the returned paths, or with the requested
            // paths when none are returned.
            if (swAddin.ShowCommand(servers.ToArray(), ref results))
            {
                Call_PanelRefresh(results ?? servers.ToArray());
            }
        }

        private void menuItem_Edit_Click(object sender, EventArgs e)
        {
            if (swAddin == null || swAddin.SwApp == null) return;
            List<string> servers = new List<string>();
            lock (FileListView)
            {
                if (FileListView.SelectedItems == null || FileListView.SelectedItems.Count < 1) return;
                foreach (ListViewItem item in FileListView.SelectedItems)
                {
                    FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile((string)item.Tag);
                    // Files without a server path are skipped, because edit works only on server
                    // files.
                    if (data != null && !string.IsNullOrEmpty(data.ServerPath))
                    {
                        servers.Add(data.ServerPath);
                    }
                }
            }
            string[] results = null;
            if (swAddin.EditCommand(servers.ToArray(), ref results))
            {
                Call_PanelRefresh(results ?? servers.ToArray());
            }
        }

        private void menuItem_Server_Click(object sender, EventArgs e)
        {
            string path = string.Empty;
            lock (FileListView)
            {
                if (FileListView.SelectedItems == null || FileListView.SelectedItems.Count < 1)
                {
                    // With no row selected, the selected folder's shared folder is opened instead.
                    Folder_OpenShareFolder();
                    return;
                }
                // Only the first selected row is used.
                path = FileListView.SelectedItems[0]?.Tag as string;
                if (string.IsNullOrEmpty(path)) return;
            }
            string parent = PathIO.GetParentPath(path);
            if (string.IsNullOrEmpty(parent) || !PathIO.ExistsFolder(parent)) return;
            // An existing file is passed as it is, and otherwise its parent folder is opened.
            Utility.OpenFolder(PathIO.ExistsFile(path) ? path : parent);
        }

        private void menuItem_Local_Click(object sender, EventArgs e)
        {
            string path = string.Empty;
            lock (FileListView)
            {
                if (FileListView.SelectedItems == null || FileListView.SelectedItems.Count < 1)
                {
                    Folder_OpenLocalFolder();
                    return;
                }
                path = FileListView.SelectedItems[0].Tag as string;
                if (string.IsNullOrEmpty(path)) return;
            }
            // The local path comes from the cached item, since the row Tag holds the key and not
            // the local path.
            FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile(path);
            if (data == null) return;
            if (string.IsNullOrEmpty(data.LocalPath)) return;
            string parent = PathIO.GetParentPath(data.LocalPath);
            if (string.IsNullOrEmpty(parent)) return;
            // A missing local parent folder is created before it is opened.
            if (!PathIO.ExistsFolder(parent))
            {
                PathIO.CreateDirectory(parent);
            }
            Utility.OpenFolder(PathIO.ExistsFile(data.LocalPath) ? data.LocalPath : parent);
        }

        private void menuItem_FileManager_Click(object sender, EventArgs e)
        {
            // Only an explicit false result blocks the action. A null add-in passes this check.
            if (swAddin?.CheckEnableMutex() == false) return;
            MutexItemData target = GetSelectedTreeNodeData();
            FileItemData[] selected = GetSelectedListViewItemData();
            // The first selected file takes priority over the selected folder.
            if (selected != null && selected.Length != 0 && selected[0] != null)
            {
                target = selected[0];
            }
            if (target != null)
            {
                // The server path is used when set, and the local path otherwise.
                swAddin.FileManager(string.IsNullOrEmpty(target.ServerPath) ? target.LocalPath : target.ServerPath);
            }
        }

        private void menuItem_DisplayFormat_Click(object sender, EventArgs e)
        {
            try
            {
                ClearStatusBar();
                CancelAsync(false);
                ToolStripMenuItem clicked = sender as ToolStripMenuItem;
                if (clicked == null) return;
                // The mode is chosen by position in the drop-down, not by Tag. Positions 0 to 3
                // are the icon sizes and anything else means detail, so reordering the menu items
                // changes this mapping.
                int clickedIndex = menuItem_DisplayFormat.DropDownItems.IndexOf(clicked);
                if (clickedIndex < 0) return;
                for (int i = 0; i < menuItem_DisplayFormat.DropDownItems.Count; i++)
                {
                    ToolStripMenuItem item = menuItem_DisplayFormat.DropDownItems[i] as ToolStripMenuItem;
                    if (item == null) continue;
                    // Every entry is unchecked except the clicked one, so exactly one format stays
                    // checked.
                    item.Checked = i == clickedIndex;
                    if (!item.Checked) continue;
                    // The new mode is stored in the persistent setting and in the field together,
                    // so the next Load restores it.
                    switch (i)
                    {
                        case 0:
                            RegSettingData.MutexSWDisplayMode = displayMode = DisplayMode.eExtraLarge;
                            break;
                        case 1:
                            RegSettingData.MutexSWDisplayMode = displayMode = DisplayMode.eLarge;
                            break;
                        case 2:
                            RegSettingData.MutexSWDisplayMode = displayMode = DisplayMode.eMedium;
                            break;
                        case 3:
                            RegSettingData.MutexSWDisplayMode = displayMode = DisplayMode.eSmall;
                            break;
                        default:
                            RegSettingData.MutexSWDisplayMode = displayMode = DisplayMode.eDetail;
                            break;
                    }
                }
                string[] files = null;
                if (SearchResultDirs != null)
                {
                    files = SearchResultDirs;
                }
                else
                {
                    // The folder last shown in the list is preferred over the current tree
                    // selection.
                    TreeNodeData data = FileListView.Tag as TreeNodeData;
                    if (data == null)
                    {
                        data = GetSelectedTreeNodeData();
                    }
                    files = data?.GetFileList(true);
                }
                lock (FileListView)
                {
                    // Clearing the rows forces the builders to rebuild, even when the paths are
                    // the same, so the new view mode takes effect.
                    FileListView.Items.Clear();
                }
                // A null file list, when no folder can be found, leaves the list empty.
                FileListView_Refresh(files, null);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        private void menuItem_Refresh_Click(object sender, EventArgs e)
        {
            // The rows are not cleared here, so an unchanged list keeps its rows. Only the worker
            // pass refreshes their properties and icons.
            if (SearchResultDirs != null)
            {
                FileListView_Refresh(SearchResultDirs, null);
                return;
            }
            TreeNodeData data = FileListView.Tag as TreeNodeData;
            if (data == null)
            {
                data = GetSelectedTreeNodeData();
                if (data == null) return;
            }
            // The file list is fetched again from the folder, so added or removed files show up.
            FileListView_Refresh(data.GetFileList(true), null);
        }

        private void menuItem_Download_Click(object sender, EventArgs e)
        {
            if (swAddin == null) return;
            List<string> servers = new List<string>();
            lock (FileListView)
            {
                // With no row selected, the command applies to the whole selected folder.
                if (FileListView.SelectedItems == null || FileListView.SelectedItems.Count < 1)
                {
                    Folder_Download();
                    return;
                }
                foreach (ListViewItem item in FileListView.SelectedItems)
                {
                    FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile((string)item.Tag);
                    if (data != null && !string.IsNullOrEmpty(data.ServerPath))
                    {
                        servers.Add(data.ServerPath);
                    }
                }
            }
            // The result is ignored, so the list is not refreshed after a file-level download.
            swAddin.DownloadCommand(servers.ToArray(), false);
        }

        private void menuItem_Checkout_Click(object sender, EventArgs e)
        {
            if (swAddin == null) return;
            List<string> servers = new List<string>();
            lock (FileListView)
            {
                // With no row selected, the whole selected folder is checked out.
                if (FileListView.SelectedItems == null || FileListView.SelectedItems.Count < 1)
                {
                    Folder_Checkout();
                    return;
                }
                foreach (ListViewItem item in FileListView.SelectedItems)
                {
                    FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile((string)item.Tag);
                    if (data != null && !string.IsNullOrEmpty(data.ServerPath))
                    {
                        servers.Add(data.ServerPath);
                    }
                }
            }
            // As with download, the list is not refreshed after a file-level checkout.
            swAddin.CheckoutCommand(servers.ToArray());
        }

        private void menuItem_Checkin_Click(object sender, EventArgs e)
        {
            if (swAddin == null) return;
            List<string> locals = new List<string>();
            lock (FileListView)
            {
                // With no row selected, the whole selected folder is checked in.
                if (FileListView.SelectedItems == null || FileListView.SelectedItems.Count < 1)
                {
                    Folder_Checkin();
                    return;
                }
                foreach (ListViewItem item in FileListView.SelectedItems)
                {
                    FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile((string)item.Tag);
                    if (data != null && !string.IsNullOrEmpty(data.LocalPath))
                    {
                        locals.Add(data.LocalPath);
                    }
                }
            }
            // Checkin sends local paths, and files without a local copy are skipped.
            swAddin.CheckinCommand(locals.ToArray());
        }

        private void menuItem_Cancel_Click(object sender, EventArgs e)
        {
            if (swAddin == null) return;
            FileItemData[] selected = GetSelectedListViewItemData();
            // With no row selected, the selected folder's checkout is cancelled.
            if (selected == null || selected.Length < 1)
            {
                Folder_Cancel();
                return;
            }
            // Server paths are taken as they are, so empty ones are passed on.
            string[] servers = selected.Select(data => data.ServerPath).ToArray();
            if (servers == null) return;
            swAddin.CancelCommand(servers);
        }

        private void menuItem_History_Click(object sender, EventArgs e)
        {
            if (swAddin == null) return;
            string path = string.Empty;
            lock (FileListView)
            {
                // History needs exactly one selected row, otherwise it does nothing.
                if (FileListView.SelectedItems == null || FileListView.SelectedItems.Count != 1) return;
                path = FileListView.SelectedItems[0]?.Tag as string;
                if (string.IsNullOrEmpty(path)) return;
            }
            FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile(path);
            if (data == null) return;
            swAddin.HistoryCommand(data.ServerPath);
        }

        private void menuItem_Delete_Click(object sender, EventArgs e)
        {
            if (swAddin == null) return;
            List<string> paths = new List<string>();
            lock (FileListView)
            {
                if (FileListView.SelectedItems == null || FileListView.SelectedItems.Count < 1) return;
                foreach (ListViewItem item in FileListView.SelectedItems)
                {
                    FileItemData data = TLSWAddin.SwAddin.FidManager.FindCacheFile((string)item.Tag);
                    if (data != null)
                    {
                        string path = data.ServerPath;
                        // The server path is used when set, and the local path otherwise, so files
                        // that exist only locally can be deleted too.
                        if (string.IsNullOrEmpty(path)) path = data.LocalPath;
                        paths.Add(path);
                    }
                }
            }
            if (swAddin.DeleteCommand(paths.ToArray()))
            {
                // The deleted paths are forced through the refresh, so their cache entries are
                // updated and removed rows are detected.
                Call_PanelRefresh(paths.ToArray());
            }
        }

        private void ThumbnailChange_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                // Runs on the worker thread. With no server object or no arguments, the worker is
                // marked cancelled and makes no progress calls.
                TLServerLib.ITLServer server = TLSWAddin.SwAddin.GetTLServer();
                if (server == null)
                {
                    e.Cancel = true;
                    return;
                }
                BackgroundArgument argument = e.Argument as BackgroundArgument;
                if (argument == null)
                {
                    e.Cancel = true;
                    return;
                }
                string[] filepaths = argument.Filepaths;
                if (filepaths == null)
                {
                    e.Cancel = true;
                    return;
                }
                string[] forcepaths = argument.ForcePaths;
                // Forced paths are appended, and duplicates that differ only in letter case are
                // removed before the server call.
                List<string> targets = new List<string>(filepaths);
                if (forcepaths != null)
                {
                    targets.AddRange(forcepaths);
                }
                string[] paths = targets.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                object objServers, objLocals, objModifieds, objSizes, objUsers;
                // One server call returns parallel arrays for every path: server path, local path,
                // modified date, size and checkout user.
                server.GetKeyDates(paths, out objServers, out objLocals, out objModifieds, out objSizes, out objUsers);
                string[] servers = objServers as string[];
                string[] locals = objLocals as string[];
                string[] modifieds = objModifieds as string[];
                string[] users = objUsers as string[];
                long[] sizes = objSizes as long[];
                // The returned arrays are indexed together, so servers, locals, modifieds, users and
                // sizes must all have the same length and order.
                int count = servers.Length;
                for (int i = 0; i < count; i++)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }
                    bool isUpdated = false;
                    bool isForce = false;
                    bool isOtherFolder = false;
                    if (forcepaths != null)
                    {
                        // A forced path is matched against the returned server path, ignoring
                        // letter case. Forcing makes UpdateFileData treat the entry as needing an
                        // update.
                        if (forcepaths.Any(path => string.Compare(path, servers[i], true) == 0))
                        {
                            isForce = true;
                            // A forced path whose parent folder differs from every displayed path
                            // is still updated in the cache, but not reported. The visible list
                            // has no row for it.
                            if (!filepaths.Any(path => PathIO.Equal(PathIO.GetParentPath(path), PathIO.GetParentPath(servers[i]))))
                            {
                                isOtherFolder = true;
                            }
                        }
                    }
                    // displayMode is read on the worker thread, so a mode change while this worker
                    // runs applies to the items that follow.
                    FileItemData data = TLSWAddin.SwAddin.FidManager.UpdateFileData(servers[i], locals[i], modifieds[i], users[i], sizes[i], displayMode, isForce, out isUpdated);
                    // Only entries that UpdateFileData marks as updated reach the UI thread.
                    // Unchanged files cost no redraw.
                    if (data != null && isUpdated && !isOtherFolder)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                        // The index argument is only the loop position.
                        // ThumbnailChange_ProgressChanged matches rows by DataKey.
                        worker.ReportProgress(i, data);
                    }
                }
            }
            catch (Exception ex)
            {
                e.Cancel = true;
                Log.WriteLine(ex.ToString());
            }
        }

        private void ThumbnailChange_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Removing the worker here keeps CancelAsync(true) from waiting on workers that have
            // finished.
            bgWorkers.Remove(sender as BackgroundWorker);
            FileListView.Refresh();
            Cursor.Current = Cursors.Default;
        }

        private void ReplaceImageList(ImageList images, ListViewItem item, Image image)
        {
            if (image == null) return;
            lock (images)
            {
                // Index 0 holds the shared default icon, so a row still using it gets a new image
                // appended instead of replacing the default for every row. A valid index above 0
                // is overwritten in place.
                if (0 < item.ImageIndex && item.ImageIndex < images.Images.Count)
                {
                    images.Images[item.ImageIndex] = image;
                }
                else
                {
                    item.ImageIndex = AddImageList(images, image);
                }
            }
        }

        private int AddImageList(ImageList images, Image image)
        {
            // Returns the new image's index. For example, a list holding only the default icon
            // returns 1 for the first add.
            if (image != null)
            {
                lock (images)
                {
                    images.Images.Add(image);
                    return images.Images.Count - 1;
                }
            }
            // A null image maps to index 0, the default icon, when the list has one, and to -1,
            // meaning no image, when it is empty.
            return images.Images.Count > 0 ? 0 : -1;
        }

        private void ThumbnailChange_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. Layout is suspended while the matching rows change and
            // resumed in finally.
            FileListView.SuspendLayout();
            try
            {
                FileItemData data = e.UserState as FileItemData;
                if (data == null) return;
                lock (FileListView)
                {
                    int count = FileListView.Items.Count;
                    for (int i = 0; i < count; i++)
                    {
                        ListViewItem item = FileListView.Items[i];
                        if (item == null) continue;
                        // All rows with the same key are updated, compared without regard to
                        // letter case.
                        if (string.Compare((string)item.Tag, data.DataKey, true) != 0) continue;
                        item.ForeColor = data.TextColor;
                        Image image = null;
                        // The image is chosen by the current mode, which may differ from the mode
                        // the worker used if the user switched views meanwhile.
                        switch (displayMode)
                        {
                            case DisplayMode.eExtraLarge:
                                image = data.Overlay256;
                                break;
                            case DisplayMode.eLarge:
                                image = data.Overlay96;
                                break;
                            case DisplayMode.eMedium:
                                image = data.Overlay48;
                                break;
                            default:
                                image = data.Overlay16;
                                break;
                        }
                        // Thumbnail images always go into LargeImagelist, whatever the current
                        // view.
                        ReplaceImageList(LargeImagelist, item, image);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
            finally
            {
                FileListView.ResumeLayout();
            }
        }

        /// <summary>
        /// The detail-view worker follows the same validation and merge steps as
        /// ThumbnailChange_DoWork. It also fetches the column property values.
        /// </summary>
        private void GetFileproperty_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            TLServerLib.ITLServer server = TLSWAddin.SwAddin.GetTLServer();
            if (server == null)
            {
                e.Cancel = true;
                return;
            }
            BackgroundArgument argument = e.Argument as BackgroundArgument;
            if (argument == null)
            {
                e.Cancel = true;
                return;
            }
            string[] filepaths = argument.Filepaths;
            if (filepaths == null)
            {
                e.Cancel = true;
                return;
            }
            string[] forcepaths = argument.ForcePaths;
            List<string> targets = new List<string>(filepaths);
            if (forcepaths != null)
            {
                targets.AddRange(forcepaths);
            }
            string[] paths = targets.Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
            object objServers, objLocals, objModifieds, objSizes, objUsers;
            server.GetKeyDates(paths, out objServers, out objLocals, out objModifieds, out objSizes, out objUsers);
            string[] servers = objServers as string[];
            string[] locals = objLocals as string[];
            string[] modifieds = objModifieds as string[];
            string[] users = objUsers as string[];
            long[] sizes = objSizes as long[];
            int count = servers.Length;
            for (int i = 0; i < count; i++)
            {
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                bool isForce = false;
                bool isOtherFolder = false;
                bool isUpdated;
                if (forcepaths != null)
                {
                    if (forcepaths.Any(path => string.Compare(path, servers[i], true) == 0))
                    {
                        isForce = true;
                        if (!filepaths.Any(path => PathIO.Equal(PathIO.GetParentPath(path), PathIO.GetParentPath(servers[i]))))
                        {
                            isOtherFolder = true;
                        }
                    }
                }
                // Always passes DisplayMode.eDetail, whatever mode is selected, because this
                // worker only feeds the detail table.
                FileItemData data = TLSWAddin.SwAddin.FidManager.UpdateFileData(servers[i], locals[i], modifieds[i], users[i], sizes[i], DisplayMode.eDetail, isForce, out isUpdated);
                if (data != null && isUpdated && !isOtherFolder)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // Files checked out by someone else, or marked for refresh, are passed to
                    // GetPropertyValue with the refresh flag set.
                    bool isRefreshNeeded = data.OverlayIconType == OverlayType.eOtherCheckout || data.OverlayIconType == OverlayType.eRefresh;
                    // headersInfo is read on the worker thread, under the lock the column handlers
                    // take to change it. Reordering columns meanwhile only affects which values
                    // are fetched, since the progress handler writes by the current column tags.
                    string[] names;
                    lock (headersInfo)
                    {
                        names = headersInfo.Select(header => header.CanonicalName).ToArray();
                    }
                    // A file is reported only when GetPropertyValue returns true. Files whose
                    // values did not change are not redrawn.
                    if (data.GetPropertyValue(names, isRefreshNeeded))
                    {
                        worker.ReportProgress(i, data);
                    }
                }
            }
        }

        private void GetFileproperty_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker is removed from the list and the view redrawn once all of its updates
            // have arrived.
            bgWorkers.Remove(sender as BackgroundWorker);
            FileListView.Refresh();
            Cursor.Current = Cursors.Default;
        }

        private void GetFileproperty_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            FileListView.SuspendLayout();
            try
            {
                FileItemData data = e.UserState as FileItemData;
                if (data == null) return;
                lock (FileListView)
                {
                    int columnCount = FileListView.Columns.Count;
                    foreach (ListViewItem item in FileListView.Items)
                    {
                        if (item == null) continue;
                        string key = item.Tag as string;
                        // Rows are matched by DataKey without regard to letter case. Rows without
                        // a string key are skipped.
                        if (string.IsNullOrEmpty(key) || !key.Equals(data.DataKey, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        item.ForeColor = data.TextColor;
                        // The small icon is updated in place, and a row still on the default icon
                        // gets a new appended image.
                        ReplaceImageList(SmallImagelist, item, data.Overlay16);
                        for (int column = 0; column < columnCount; column++)
                        {
                            SystemPropertyItem property = FileListView.Columns[column].Tag as SystemPropertyItem;
                            if (property == null) continue;
                            // The file name column is skipped because the name was set when the
                            // row was built and does not change here.
                            if (property.CanonicalName.Equals("System.FileName", StringComparison.OrdinalIgnoreCase)) continue;
                            string value = data.GetPropValue(property.CanonicalName);
                            if (column == 0)
                            {
                                item.Text = value;
                            }
                            else if (column < item.SubItems.Count)
                            {
                                // Only existing sub-items are written, so a value is dropped
                                // rather than appended when the row has fewer columns than the
                                // view.
                                item.SubItems[column].Text = value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
            finally
            {
                FileListView.ResumeLayout();
            }
        }

        /// <summary>
        /// Returns true only when at least one header was loaded. Load depends on this before it
        /// reads headersInfo[0].
        /// </summary>
        private bool LoadColumnHeaderSetting()
        {
            try
            {
                Type type = typeof(ColomnHeadersSettingData);
                ColomnHeadersSettingData setting = default(ColomnHeadersSettingData);
                // Defaults are prepared first so that a missing or unreadable file still yields
                // the built-in header set.
                ColomnHeadersSettingData.Initialize(ref setting);
                object boxed = setting;
                string error;
                // On a failed load the object is re-initialized, because a partial read could have
                // left it half-filled.
                if (!PathIO.LoadXmlFile(Const.ColumnHeadersPath, type, ref boxed, out error))
                {
                    ColomnHeadersSettingData.Initialize(ref setting);
                    boxed = setting;
                }
                // The header dictionary is read by reflection from the field named DefalutHeaders.
                // A missing field or a null or wrongly typed value counts as failure.
                System.Reflection.FieldInfo field = type.GetField("DefalutHeaders");
                if (field == null) return false;
                object value = field.GetValue(boxed);
                if (value == null) return false;
                DictionaryEx<int, ColumnHeaderInfo> headers = value as DictionaryEx<int, ColumnHeaderInfo>;
                if (headers == null) return false;
                // The header order follows the dictionary's Values order.
                headersInfo = new List<ColumnHeaderInfo>(headers.Values);
                return headersInfo.Count > 0;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The file is loaded first so that fields other than the headers keep their stored values
        /// when it is written back.
        /// </summary>
        private bool SaveColumnHeaderSetting()
        {
            try
            {
                Type type = typeof(ColomnHeadersSettingData);
                ColomnHeadersSettingData setting = default(ColomnHeadersSettingData);
                ColomnHeadersSettingData.Initialize(ref setting);
                object boxed = setting;
                string error;
                if (!PathIO.LoadXmlFile(Const.ColumnHeadersPath, type, ref boxed, out error))
                {
                    ColomnHeadersSettingData.Initialize(ref setting);
                    boxed = setting;
                }
                System.Reflection.FieldInfo field = type.GetField("DefalutHeaders");
                if (field == null) return false;
                // The headers are stored under keys 0 to n-1 in their current order, so reordered
                // columns persist.
                DictionaryEx<int, ColumnHeaderInfo> headers = new DictionaryEx<int, ColumnHeaderInfo>();
                for (int i = 0; i < headersInfo.Count; i++)
                {
                    headers[i] = headersInfo[i];
                }
                // Reflection writes into the boxed object, and that same object is what
                // SaveXmlFile serializes.
                field.SetValue(boxed, headers);
                if (!PathIO.SaveXmlFile(Const.ColumnHeadersPath, type, boxed, out error))
                {
                    Error.Message = error;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Each call reads the system settings file again. An unknown field name returns false,
        /// while a field whose value is null still returns true.
        /// </summary>
        private bool LoadSystemSetting(string name, out object value)
        {
            value = null;
            try
            {
                Type type = typeof(SystemSettingData);
                SystemSettingData setting = default(SystemSettingData);
                SystemSettingData.Initialize(ref setting);
                object boxed = setting;
                string error;
                if (!PathIO.LoadXmlFile(Const.SystemSetting, type, ref boxed, out error))
                {
                    SystemSettingData.Initialize(ref setting);
                    boxed = setting;
                }
                // The value is returned as object, and callers convert it to the type they need.
                System.Reflection.FieldInfo field = type.GetField(name);
                if (field == null) return false;
                value = field.GetValue(boxed);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Same pattern as LoadSystemSetting, reading one field by name from the user settings file
        /// each time.
        /// </summary>
        private bool LoadUserSetting(string propname, out object propvalue)
        {
            propvalue = null;
            try
            {
                Type type = typeof(UserSettingData);
                UserSettingData setting = default(UserSettingData);
                UserSettingData.Initialize(ref setting);
                object boxed = setting;
                string error;
                if (!PathIO.LoadXmlFile(Const.UserSetting, type, ref boxed, out error))
                {
                    UserSettingData.Initialize(ref setting);
                    boxed = setting;
                }
                System.Reflection.FieldInfo field = type.GetField(propname);
                if (field == null) return false;
                propvalue = field.GetValue(boxed);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: search controls in the top row, then a horizontal split with the tree
        /// above the file list. The display-format entries carry the Tags "1" to "5" in menu order.
        /// The panel's own KeyUp is also routed to SearchTextBox_KeyUp.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TLTaskPanel));
            this.FolderContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItem_FolderRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_FolderShare = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_FolderLocal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_FolderFileManger = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_FolderDownload = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_FolderCheckout = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_FolderCheckin = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_FolderCancel = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_FolderDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.FileContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItem_View = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Edit = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Server = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Local = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Refresh = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_DisplayFormat = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_ExtraLargeIcon = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_LargeIcon = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_MediumIcon = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_SmallIcon = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Details = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_FileManager = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Download = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Checkout = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Checkin = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem_Cancel = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_History = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.menuItem_Delete = new System.Windows.Forms.ToolStripMenuItem();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.treeView = new DoubleBufferTreeView();
            this.FileListView = new DoubleBufferListView();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.SearchTextBox = new System.Windows.Forms.TextBox();
            this.AllTextSearchButton = new System.Windows.Forms.Button();
            this.SearchTextBoxClearButton = new System.Windows.Forms.Button();
            this.SearchArrangeComboBox = new System.Windows.Forms.ComboBox();
            this.FolderContextMenu.SuspendLayout();
            this.FileContextMenu.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // FolderContextMenu
            // 
            this.FolderContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_FolderRefresh,
            this.toolStripSeparator3,
            this.menuItem_FolderShare,
            this.menuItem_FolderLocal,
            this.toolStripSeparator4,
            this.menuItem_FolderFileManger,
            this.toolStripSeparator10,
            this.menuItem_FolderDownload,
            this.menuItem_FolderCheckout,
            this.menuItem_FolderCheckin,
            this.menuItem_FolderCancel,
            this.toolStripSeparator5,
            this.menuItem_FolderDelete});
            this.FolderContextMenu.Name = "FolderContextMenu";
            this.FolderContextMenu.Size = new System.Drawing.Size(184, 226);
            this.FolderContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.FolderContextMenu_Opening);
            // 
            // menuItem_FolderRefresh
            // 
            this.menuItem_FolderRefresh.Name = "menuItem_FolderRefresh";
            this.menuItem_FolderRefresh.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FolderRefresh.Text = "最新の情報に更新";
            this.menuItem_FolderRefresh.Click += new System.EventHandler(this.menuItem_FolderRefresh_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_FolderShare
            // 
            this.menuItem_FolderShare.Image = global::TLSWAddin.Properties.Resources.openserver16;
            this.menuItem_FolderShare.Name = "menuItem_FolderShare";
            this.menuItem_FolderShare.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FolderShare.Text = "共有フォルダーを開く";
            this.menuItem_FolderShare.Click += new System.EventHandler(this.menuItem_FolderServer_Click);
            // 
            // menuItem_FolderLocal
            // 
            this.menuItem_FolderLocal.Image = global::TLSWAddin.Properties.Resources.openlocal16;
            this.menuItem_FolderLocal.Name = "menuItem_FolderLocal";
            this.menuItem_FolderLocal.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FolderLocal.Text = "作業フォルダーを開く";
            this.menuItem_FolderLocal.Click += new System.EventHandler(this.menuItem_FolderLocal_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_FolderFileManger
            // 
            this.menuItem_FolderFileManger.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_FolderFileManger.Image")));
            this.menuItem_FolderFileManger.Name = "menuItem_FolderFileManger";
            this.menuItem_FolderFileManger.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FolderFileManger.Text = "ファイル管理";
            this.menuItem_FolderFileManger.Click += new System.EventHandler(this.menuItem_FolderFileManger_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_FolderDownload
            // 
            this.menuItem_FolderDownload.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_FolderDownload.Image")));
            this.menuItem_FolderDownload.Name = "menuItem_FolderDownload";
            this.menuItem_FolderDownload.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FolderDownload.Text = "最新の取得";
            this.menuItem_FolderDownload.Click += new System.EventHandler(this.menuItem_FolderDownload_Click);
            // 
            // menuItem_FolderCheckout
            // 
            this.menuItem_FolderCheckout.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_FolderCheckout.Image")));
            this.menuItem_FolderCheckout.Name = "menuItem_FolderCheckout";
            this.menuItem_FolderCheckout.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FolderCheckout.Text = "チェックアウト";
            this.menuItem_FolderCheckout.Click += new System.EventHandler(this.menuItem_FolderCheckout_Click);
            // 
            // menuItem_FolderCheckin
            // 
            this.menuItem_FolderCheckin.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_FolderCheckin.Image")));
            this.menuItem_FolderCheckin.Name = "menuItem_FolderCheckin";
            this.menuItem_FolderCheckin.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FolderCheckin.Text = "チェックイン";
            this.menuItem_FolderCheckin.Click += new System.EventHandler(this.menuItem_FolderCheckin_Click);
            // 
            // menuItem_FolderCancel
            // 
            this.menuItem_FolderCancel.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_FolderCancel.Image")));
            this.menuItem_FolderCancel.Name = "menuItem_FolderCancel";
            this.menuItem_FolderCancel.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FolderCancel.Text = "チェックアウトの取り消し";
            this.menuItem_FolderCancel.Click += new System.EventHandler(this.menuItem_FolderCancel_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_FolderDelete
            // 
            this.menuItem_FolderDelete.Image = global::TLSWAddin.Properties.Resources.erasure16;
            this.menuItem_FolderDelete.Name = "menuItem_FolderDelete";
            this.menuItem_FolderDelete.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FolderDelete.Text = "削除";
            this.menuItem_FolderDelete.Click += new System.EventHandler(this.menuItem_FolderDelete_Click);
            // 
            // FileContextMenu
            // 
            this.FileContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_View,
            this.menuItem_Edit,
            this.toolStripSeparator1,
            this.menuItem_Server,
            this.menuItem_Local,
            this.menuItem_Refresh,
            this.toolStripSeparator2,
            this.menuItem_DisplayFormat,
            this.toolStripSeparator9,
            this.menuItem_FileManager,
            this.toolStripSeparator6,
            this.menuItem_Download,
            this.menuItem_Checkout,
            this.menuItem_Checkin,
            this.menuItem_Cancel,
            this.toolStripSeparator7,
            this.menuItem_History,
            this.toolStripSeparator8,
            this.menuItem_Delete});
            this.FileContextMenu.Name = "contextMenu";
            this.FileContextMenu.Size = new System.Drawing.Size(184, 326);
            this.FileContextMenu.Text = "チェックアウト";
            this.FileContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
            // 
            // menuItem_View
            // 
            this.menuItem_View.Name = "menuItem_View";
            this.menuItem_View.Size = new System.Drawing.Size(183, 22);
            this.menuItem_View.Text = "表示";
            this.menuItem_View.Click += new System.EventHandler(this.menuItem_View_Click);
            // 
            // menuItem_Edit
            // 
            this.menuItem_Edit.Name = "menuItem_Edit";
            this.menuItem_Edit.Size = new System.Drawing.Size(183, 22);
            this.menuItem_Edit.Text = "編集";
            this.menuItem_Edit.Click += new System.EventHandler(this.menuItem_Edit_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_Server
            // 
            this.menuItem_Server.Image = global::TLSWAddin.Properties.Resources.openserver16;
            this.menuItem_Server.Name = "menuItem_Server";
            this.menuItem_Server.Size = new System.Drawing.Size(183, 22);
            this.menuItem_Server.Text = "共有フォルダーを開く";
            this.menuItem_Server.Click += new System.EventHandler(this.menuItem_Server_Click);
            // 
            // menuItem_Local
            // 
            this.menuItem_Local.Image = global::TLSWAddin.Properties.Resources.openlocal16;
            this.menuItem_Local.Name = "menuItem_Local";
            this.menuItem_Local.Size = new System.Drawing.Size(183, 22);
            this.menuItem_Local.Text = "作業フォルダーを開く";
            this.menuItem_Local.Click += new System.EventHandler(this.menuItem_Local_Click);
            // 
            // menuItem_Refresh
            // 
            this.menuItem_Refresh.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_Refresh.Image")));
            this.menuItem_Refresh.Name = "menuItem_Refresh";
            this.menuItem_Refresh.Size = new System.Drawing.Size(183, 22);
            this.menuItem_Refresh.Text = "リストの更新";
            this.menuItem_Refresh.Click += new System.EventHandler(this.menuItem_Refresh_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_DisplayFormat
            // 
            this.menuItem_DisplayFormat.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItem_ExtraLargeIcon,
            this.menuItem_LargeIcon,
            this.menuItem_MediumIcon,
            this.menuItem_SmallIcon,
            this.menuItem_Details});
            this.menuItem_DisplayFormat.Name = "menuItem_DisplayFormat";
            this.menuItem_DisplayFormat.Size = new System.Drawing.Size(183, 22);
            this.menuItem_DisplayFormat.Text = "表示形式";
            // 
            // menuItem_ExtraLargeIcon
            // 
            this.menuItem_ExtraLargeIcon.CheckOnClick = true;
            this.menuItem_ExtraLargeIcon.Name = "menuItem_ExtraLargeIcon";
            this.menuItem_ExtraLargeIcon.Size = new System.Drawing.Size(133, 22);
            this.menuItem_ExtraLargeIcon.Tag = "1";
            this.menuItem_ExtraLargeIcon.Text = "特大アイコン";
            this.menuItem_ExtraLargeIcon.Click += new System.EventHandler(this.menuItem_DisplayFormat_Click);
            // 
            // menuItem_LargeIcon
            // 
            this.menuItem_LargeIcon.CheckOnClick = true;
            this.menuItem_LargeIcon.Name = "menuItem_LargeIcon";
            this.menuItem_LargeIcon.Size = new System.Drawing.Size(133, 22);
            this.menuItem_LargeIcon.Tag = "2";
            this.menuItem_LargeIcon.Text = "大アイコン";
            this.menuItem_LargeIcon.Click += new System.EventHandler(this.menuItem_DisplayFormat_Click);
            // 
            // menuItem_MediumIcon
            // 
            this.menuItem_MediumIcon.Checked = true;
            this.menuItem_MediumIcon.CheckOnClick = true;
            this.menuItem_MediumIcon.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuItem_MediumIcon.Name = "menuItem_MediumIcon";
            this.menuItem_MediumIcon.Size = new System.Drawing.Size(133, 22);
            this.menuItem_MediumIcon.Tag = "3";
            this.menuItem_MediumIcon.Text = "中アイコン";
            this.menuItem_MediumIcon.Click += new System.EventHandler(this.menuItem_DisplayFormat_Click);
            // 
            // menuItem_SmallIcon
            // 
            this.menuItem_SmallIcon.CheckOnClick = true;
            this.menuItem_SmallIcon.Name = "menuItem_SmallIcon";
            this.menuItem_SmallIcon.Size = new System.Drawing.Size(133, 22);
            this.menuItem_SmallIcon.Tag = "4";
            this.menuItem_SmallIcon.Text = "小アイコン";
            this.menuItem_SmallIcon.Click += new System.EventHandler(this.menuItem_DisplayFormat_Click);
            // 
            // menuItem_Details
            // 
            this.menuItem_Details.Name = "menuItem_Details";
            this.menuItem_Details.Size = new System.Drawing.Size(133, 22);
            this.menuItem_Details.Tag = "5";
            this.menuItem_Details.Text = "詳細";
            this.menuItem_Details.Click += new System.EventHandler(this.menuItem_DisplayFormat_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_FileManager
            // 
            this.menuItem_FileManager.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_FileManager.Image")));
            this.menuItem_FileManager.Name = "menuItem_FileManager";
            this.menuItem_FileManager.Size = new System.Drawing.Size(183, 22);
            this.menuItem_FileManager.Text = "ファイル管理";
            this.menuItem_FileManager.Click += new System.EventHandler(this.menuItem_FileManager_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_Download
            // 
            this.menuItem_Download.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_Download.Image")));
            this.menuItem_Download.Name = "menuItem_Download";
            this.menuItem_Download.Size = new System.Drawing.Size(183, 22);
            this.menuItem_Download.Text = "最新の取得";
            this.menuItem_Download.Click += new System.EventHandler(this.menuItem_Download_Click);
            // 
            // menuItem_Checkout
            // 
            this.menuItem_Checkout.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_Checkout.Image")));
            this.menuItem_Checkout.Name = "menuItem_Checkout";
            this.menuItem_Checkout.Size = new System.Drawing.Size(183, 22);
            this.menuItem_Checkout.Text = "チェックアウト";
            this.menuItem_Checkout.Click += new System.EventHandler(this.menuItem_Checkout_Click);
            // 
            // menuItem_Checkin
            // 
            this.menuItem_Checkin.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_Checkin.Image")));
            this.menuItem_Checkin.Name = "menuItem_Checkin";
            this.menuItem_Checkin.Size = new System.Drawing.Size(183, 22);
            this.menuItem_Checkin.Text = "チェックイン";
            this.menuItem_Checkin.Click += new System.EventHandler(this.menuItem_Checkin_Click);
            // 
            // menuItem_Cancel
            // 
            this.menuItem_Cancel.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_Cancel.Image")));
            this.menuItem_Cancel.Name = "menuItem_Cancel";
            this.menuItem_Cancel.Size = new System.Drawing.Size(183, 22);
            this.menuItem_Cancel.Text = "チェックアウトの取り消し";
            this.menuItem_Cancel.Click += new System.EventHandler(this.menuItem_Cancel_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_History
            // 
            this.menuItem_History.Image = ((System.Drawing.Image)(resources.GetObject("menuItem_History.Image")));
            this.menuItem_History.Name = "menuItem_History";
            this.menuItem_History.Size = new System.Drawing.Size(183, 22);
            this.menuItem_History.Text = "変更履歴";
            this.menuItem_History.Click += new System.EventHandler(this.menuItem_History_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(180, 6);
            // 
            // menuItem_Delete
            // 
            this.menuItem_Delete.Name = "menuItem_Delete";
            this.menuItem_Delete.Size = new System.Drawing.Size(183, 22);
            this.menuItem_Delete.Text = "削除";
            this.menuItem_Delete.Click += new System.EventHandler(this.menuItem_Delete_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.splitContainer1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(348, 605);
            this.tableLayoutPanel1.TabIndex = 5;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(3, 38);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.treeView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.FileListView);
            this.splitContainer1.Size = new System.Drawing.Size(342, 569);
            this.splitContainer1.SplitterDistance = 281;
            this.splitContainer1.TabIndex = 4;
            this.splitContainer1.TabStop = false;
            // 
            // treeView
            // 
            this.treeView.ContextMenuStrip = this.FolderContextMenu;
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.FullRowSelect = true;
            this.treeView.HideSelection = false;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.ShowLines = false;
            this.treeView.Size = new System.Drawing.Size(342, 281);
            this.treeView.TabIndex = 0;
            this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeExpand);
            this.treeView.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeSelect);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseDown);
            this.treeView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseMove);
            // 
            // FileListView
            // 
            this.FileListView.AllowColumnReorder = true;
            this.FileListView.AllowDrop = true;
            this.FileListView.ContextMenuStrip = this.FileContextMenu;
            this.FileListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FileListView.Location = new System.Drawing.Point(0, 0);
            this.FileListView.Name = "FileListView";
            this.FileListView.Size = new System.Drawing.Size(342, 284);
            this.FileListView.TabIndex = 3;
            this.FileListView.UseCompatibleStateImageBehavior = false;
            this.FileListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.FileListView_ColumnClick);
            this.FileListView.ColumnReordered += new System.Windows.Forms.ColumnReorderedEventHandler(this.FileListView_ColumnReordered);
            this.FileListView.ColumnWidthChanged += new System.Windows.Forms.ColumnWidthChangedEventHandler(this.FileListView_ColumnWidthChanged);
            this.FileListView.DoubleClick += new System.EventHandler(this.FileListView_DoubleClick);
            this.FileListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FileListView_MouseMove);
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 4;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.tableLayoutPanel2.Controls.Add(this.SearchTextBox, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.AllTextSearchButton, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.SearchTextBoxClearButton, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.SearchArrangeComboBox, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(342, 29);
            this.tableLayoutPanel2.TabIndex = 5;
            // 
            // SearchTextBox
            // 
            this.SearchTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.SearchTextBox.Location = new System.Drawing.Point(101, 5);
            this.SearchTextBox.Margin = new System.Windows.Forms.Padding(1, 3, 2, 3);
            this.SearchTextBox.Name = "SearchTextBox";
            this.SearchTextBox.Size = new System.Drawing.Size(159, 19);
            this.SearchTextBox.TabIndex = 1;
            this.SearchTextBox.WordWrap = false;
            this.SearchTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SearchTextBox_KeyPress);
            this.SearchTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SearchTextBox_KeyUp);
            // 
            // AllTextSearchButton
            // 
            this.AllTextSearchButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.AllTextSearchButton.Image = global::TLSWAddin.Properties.Resources.search16;
            this.AllTextSearchButton.Location = new System.Drawing.Point(263, 3);
            this.AllTextSearchButton.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this.AllTextSearchButton.Name = "AllTextSearchButton";
            this.AllTextSearchButton.Size = new System.Drawing.Size(38, 23);
            this.AllTextSearchButton.TabIndex = 2;
            this.AllTextSearchButton.UseVisualStyleBackColor = true;
            this.AllTextSearchButton.Click += new System.EventHandler(this.AllSearchButton_Click);
            // 
            // SearchTextBoxClearButton
            // 
            this.SearchTextBoxClearButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SearchTextBoxClearButton.Image = global::TLSWAddin.Properties.Resources.erasure16;
            this.SearchTextBoxClearButton.Location = new System.Drawing.Point(303, 3);
            this.SearchTextBoxClearButton.Margin = new System.Windows.Forms.Padding(1, 3, 3, 3);
            this.SearchTextBoxClearButton.Name = "SearchTextBoxClearButton";
            this.SearchTextBoxClearButton.Size = new System.Drawing.Size(36, 23);
            this.SearchTextBoxClearButton.TabIndex = 3;
            this.SearchTextBoxClearButton.UseVisualStyleBackColor = true;
            this.SearchTextBoxClearButton.Click += new System.EventHandler(this.SearchTextBoxClearButton_Click);
            // 
            // SearchArrangeComboBox
            // 
            this.SearchArrangeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.SearchArrangeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.SearchArrangeComboBox.FormattingEnabled = true;
            this.SearchArrangeComboBox.Location = new System.Drawing.Point(3, 4);
            this.SearchArrangeComboBox.Name = "SearchArrangeComboBox";
            this.SearchArrangeComboBox.Size = new System.Drawing.Size(94, 20);
            this.SearchArrangeComboBox.TabIndex = 0;
            // 
            // TLTaskPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "TLTaskPanel";
            this.Size = new System.Drawing.Size(348, 605);
            this.Load += new System.EventHandler(this.TLTaskPanel_Load);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SearchTextBox_KeyUp);
            this.FolderContextMenu.ResumeLayout(false);
            this.FileContextMenu.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Passed to RunWorkerAsync to carry the displayed paths and the forced paths into a
        /// worker's DoWork handler.
        /// </summary>
        private class BackgroundArgument
        {
            /// <summary>
            /// Either array may be null. The workers cancel on a null Filepaths and treat a null
            /// ForcePaths as having no forced entries.
            /// </summary>
            public BackgroundArgument(string[] filepaths, string[] forcepaths)
            {
                Filepaths = filepaths;
                ForcePaths = forcepaths;
            }

            public string[] Filepaths { get; private set; }

            public string[] ForcePaths { get; private set; }
        }
    }
}
