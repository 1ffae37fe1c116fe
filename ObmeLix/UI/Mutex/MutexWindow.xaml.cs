/*
 * Runs the file-management window: a folder tree on one side, and tabbed list panels hosted in an
 * AvalonDock document pane whose tabs are keyed by item ID in ContentId. On load it restores the
 * saved geometry, reloads the settings, and checks the root folders in the background. It also
 * waits for the tree to finish loading, then expands it to the path it was opened with. Refresh
 * and Remove pass the changed paths, plus their parent folders, to every list tab. Refresh also
 * passes them to the tree. MutexWindowModel supplies the toolbar commands, which open a dialog for
 * the selected items and then refresh the files the dialog reports. It also supplies visibility
 * and state properties that UpdateToolBar asks bindings to re-read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using System.Linq;
using System.Collections;
using Xceed.Wpf.AvalonDock.Layout;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;
using ObmeLix.Search;
using ObmeLix.Search.Common;
using System.Threading.Tasks;
using Microsoft.WindowsAPICodePack.Dialogs;
using ObmeLix.UI.Common;
using ObmeLix.UI.Mutex.Panel;
using ObmeLix.UI.History;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// MutexWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MutexWindow : BaseFileListWindow
    {
        /// <summary>
        /// Handle of the caller's window. When it is IntPtr.Zero, the topmost toggling on close and
        /// the explorer refresh are skipped.
        /// </summary>
        private IntPtr parentwnd = IntPtr.Zero;
        private string InitPath = string.Empty;

        /// <summary>
        /// Built from InitPath in ExpandSync and passed to the list panels' Select by ShowListTab,
        /// so the initial item gets selected. It is cleared once the tree expansion call has
        /// returned.
        /// </summary>
        private MutexItem InitItem = null;

        public MutexWindow(IntPtr hwnd,string path)
        {
            this.InitializeComponent();

            // The view model keeps this window so its commands and properties can query the
            // current tab and the selection.
            this.DataContext = new MutexWindowModel(this);

            parentwnd = hwnd;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.InitPath = path;
        }

        public ObmeLix.UI.Mutex.Panel.MutexListPanel CurrentListPanel
        {
            get
            {
                // SelectedContent is null when no tab is open, and the as cast gives null for
                // content of any other type.
                var tabitem = this.docpanel.SelectedContent;
                return tabitem?.Content as ObmeLix.UI.Mutex.Panel.MutexListPanel;
            }
        }

        /// <summary>
        /// ロード準備
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // A state that was never saved falls back to the default WindowState, which is Normal.
            // A position or size that was never saved keeps the value the window already has.
            this.WindowState = RegSettingData.MutexState.GetValueOrDefault();
            this.Left = RegSettingData.MutexLeft ?? this.Left;
            this.Top = RegSettingData.MutexTop ?? this.Top;
            this.Width = RegSettingData.MutexWidth ?? this.Width;
            this.Height = RegSettingData.MutexHeight ?? this.Height;
        }

        /// <summary>
        /// ロード時
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failed settings load is reported, but loading carries on.
                if (TLSetting.Load() == false)
                {
                    Error.Show(this);
                }

                // ExpandSync is async void and is not awaited, so the rest of Loaded runs while
                // the expansion is still waiting for the tree.
                this.ExpandSync();

                // The window is raised above others until the background root check below finishes
                // and resets Topmost on the UI thread.
                this.Topmost = true;
                this.Activate();

                Task.Run(() =>
                {
                    // エラー確認
                    string errorpaths;
                    // ExistRootFolders runs on a thread-pool thread, so a slow shared folder does
                    // not block the UI. Its result is brought back through Dispatcher.Invoke.
                    var existsroot = PathIOEx.ExistRootFolders(out errorpaths);

                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Topmost = false;

                        // The message appears only when the check failed and also reported at
                        // least one path.
                        if (!existsroot && !String.IsNullOrEmpty(errorpaths))
                        {
                            Message.ShowError(this,
                                    string.Format("下記の共有フォルダーにアクセスできません。\nエクスプローラーでアクセスできるかご確認ください。{0}", errorpaths));
                        }
                    }));
                });

            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(this, ex.Message);
            }
        }

        /// <summary>
        /// 終了時の削除
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                try
                {
                    TLSetting.CacheData.Abort();

                    if (this.parentwnd != IntPtr.Zero)
                    {
                        //元のウィンドウを最前面
                        ObmeLix.Common.Native.SetWindowPos(ObmeLix.Common.Native.GetParent(this.parentwnd), ObmeLix.Common.Native.HWND_TOPMOST, 0, 0, 0, 0,
                            ObmeLix.Common.Native.SWP_NOSIZE | ObmeLix.Common.Native.SWP_NOMOVE);

                        // Runs only when a parent handle was given, after its parent has been made
                        // topmost.
                        Navigate.RefreshExplorer(this.parentwnd);
                    }

                    var panel = this.CurrentListPanel;
                    if (panel != null)
                    {
                        // Only the selected tab saves its column headers. Other open tabs are not
                        // saved.
                        panel.SaveColumnHeaders();
                    }

                    // A minimized window is stored as Normal, so the window never reopens
                    // minimized.
                    RegSettingData.MutexState = WindowState == WindowState.Maximized ? WindowState.Maximized : WindowState.Normal;
                    RegSettingData.MutexLeft = Left;
                    RegSettingData.MutexTop = Top;
                    RegSettingData.MutexWidth = Width;
                    RegSettingData.MutexHeight = Height;

                    Utility.Sleep(250);
                }
                catch (Exception ex)
                {
                    Log.WriteLine(ex.ToString());
                    Message.ShowError(this, ex.Message);
                }
            }
            finally
            {
                // Runs even when saving threw, so the cache is emptied on every close.
                TLSetting.CacheData.Clear();
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Undoes the HWND_TOPMOST that Closing set on the parent's parent window.
            if (this.parentwnd != IntPtr.Zero)
            {
                //元のウィンドウを非最前面
                ObmeLix.Common.Native.SetWindowPos(ObmeLix.Common.Native.GetParent(this.parentwnd), ObmeLix.Common.Native.HWND_NOTTOPMOST, 0, 0, 0, 0,
                    ObmeLix.Common.Native.SWP_NOSIZE | ObmeLix.Common.Native.SWP_NOMOVE);
            }
        }

        /// <summary>
        /// 指定のフォルダーを展開して表示する
        /// </summary>
        /// <remarks>表示時</remarks>
        private async void ExpandSync()
        {
            this.InitItem = new MutexItem(this.InitPath);
            if (this.InitItem == null) return;

            // A folder is expanded itself, while a file expands its parent folder. For example, a
            // file at \\server\share\a\b.txt expands \\server\share\a.
            var dirpath = this.InitItem.IsFolder ? this.InitItem.ServerPath : PathIO.GetParentPath(this.InitItem.ServerPath);
            if (String.IsNullOrEmpty(dirpath) == false)
            {
                //ロード待ち
                try
                {
                    // The early returns below still pass through the finally block, so the wait
                    // cursor is always reset.
                    Utility.SetCursor(this, Cursors.Wait);

                    var viewmodel = this.tree.DataContext as MutexTreePanelModel;
                    if (viewmodel == null) return;

                    var itemgene = this.tree.TreeView.ItemContainerGenerator;
                    if (itemgene == null) return;

                    // Polls every 250 ms on a thread-pool thread and only stops once the tree view
                    // model reports IsLoad and its item containers have been generated.
                    await Task.Run(() =>
                    {
                        try
                        {
                            do
                            {
                                Utility.Sleep(250);

                            } while (viewmodel.IsLoad == false || itemgene.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLine(ex.ToString());
                        }
                    });
                    // Execution resumes on the UI thread after the await, so the tree can be
                    // expanded here directly.
                    this.tree.Expand(dirpath, true);

                    // Cleared so that later tab changes no longer reselect the initial item.
                    this.InitItem = null;
                }
                finally
                {
                    Utility.SetCursor(this, null);
                }
            }
        }

        /// <summary>
        /// 指定のフォルダーを展開して表示する
        /// </summary>
        public void Move(MutexItem item)
        {
            if (item == null)
                return;

            try
            {
                Utility.SetCursor(this, Cursors.Wait);

                // The item's ServerPath is what the tree expands, and the wait cursor stays on
                // while it runs.
                this.tree.Expand(item.ServerPath, true);
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }

        /// <summary>
        /// 指定アイテムのディレクトリ内容を表示する
        /// タブの存在チェック
        /// 既存のタブを書き換える
        /// 新規にタブを開く
        /// </summary>
        /// <param name="item"></param>
        public void ShowListTab(MutexItem item)
        {
            /// タブの存在チェック
            var content = this.docpanel.Children.FirstOrDefault(tab => item.ID.ToString() == tab.ContentId);
            // A tab with the same ID is reused only when its current item is not a search result.
            // Search tabs fall through and get retargeted or a new tab.
            if (content != null)
            {
                var panel = content.Content as ObmeLix.UI.Mutex.Panel.MutexListPanel;
                if (panel != null)
                {
                    var viewmodel = panel.DataContext as ObmeLix.UI.Mutex.Panel.MutexListPanelModel;
                    if (viewmodel != null && !viewmodel.Current.IsSearch)
                    {
                        content.IsSelected = true;
                        panel.Refresh();
                        panel.Select(this.InitItem);
                        return;
                    }
                }
            }

            /// 既存のタブを書き換える
            content = this.docpanel.SelectedContent;
            // With no reusable tab, the selected tab is repointed at the item by changing its ID
            // and title and loading the item. A new tab opens only when no tab is selected or its
            // content is not a list panel.
            if (content != null)
            {
                content.ContentId = item.ID.ToString();
                content.Title = this.GetTabTitle(item);

                var panel = content.Content as ObmeLix.UI.Mutex.Panel.MutexListPanel;
                if (panel != null)
                {
                    panel.Load(item);
                    panel.Select(this.InitItem);
                    return;
                }
            }

            /// 新規にタブを開く
            this.ShowNewListTab(item, this.InitItem);
        }

        /// <summary>
        /// 新規にタブを開く
        /// </summary>
        public void ShowNewListTab(MutexItem diritem, MutexItem selitem = null)
        {
            // A null folder item opens nothing.
            if (diritem != null)
            {
                var tabitem = new LayoutDocument();
                // This ID string is the key ShowListTab matches when it looks for an existing tab.
                tabitem.ContentId = diritem.ID.ToString();
                tabitem.Title = this.GetTabTitle(diritem);
                tabitem.CanClose = true;
                tabitem.CanFloat = false;

                var panel = new ObmeLix.UI.Mutex.Panel.MutexListPanel(diritem);
                tabitem.Content = panel;

                this.docpanel.Children.Add(tabitem);

                if (selitem != null)
                {
                    // Forces a layout pass, so the newly added panel is built before Select looks
                    // for the item in it.
                    this.UpdateLayout();

                    panel.Select(selitem);
                }
            }
        }

        /// <summary>
        /// 現在のリストビューのアイテムを選択状態にする
        /// </summary>
        public void AllSelectListItems()
        {
            var tabitem = this.docpanel.SelectedContent;
            if (tabitem != null)
            {
                var panel = tabitem.Content as ObmeLix.UI.Mutex.Panel.MutexListPanel;
                if (panel != null)
                {
                    // Acts only on the selected tab.
                    panel.AllSelect();
                }
            }
        }

        /// <summary>
        /// リロード
        /// </summary>
        public override void Refresh()
        {
            var panel = this.CurrentListPanel;
            if (panel == null) return;

            panel.Refresh();

            var current_item = panel.CurrentItem;
            // A search result refreshes only the list. When the current item is a normal folder,
            // or there is none, the tree is refreshed too.
            if (!(current_item?.IsSearch ?? false))
            {
                this.tree.Refresh();
            }
        }

        /// <summary>
        /// ファイルの更新
        /// </summary>
        public override void Refresh(IEnumerable<string> files)
        {
            // A null or empty list falls back to a full refresh of the current tab and the tree.
            if ((files?.Count() ?? 0) == 0)
            {
                this.Refresh();
                return;
            }

            // Keys are lower-cased paths, so entries differing only in case collapse into one and
            // the last spelling wins. For example, C:\A\x.txt and c:\a\X.txt produce two keys:
            // c:\a\x.txt and c:\a.
            var folders = new Dictionary<string, string>();

            var processes = files
                .SelectMany(path => new string[] { path, PathIO.GetParentPath(path) });

            foreach (var p in processes)
            {
                folders[p.ToLower()] = p;
            }

            foreach (var tab in this.docpanel.Children)
            {
                (tab.Content as ObmeLix.UI.Mutex.Panel.MutexListPanel)?.Refresh(folders.Values);
            }

            // The tree receives the whole dictionary, while the tabs only get its values.
            this.tree.Refresh(folders);
        }

        /// <summary>
        /// ファイルの削除
        /// </summary>
        public override void Remove(IEnumerable<string> files)
        {
            // An empty or null list triggers a full refresh instead of a removal.
            if ((files?.Count() ?? 0) == 0)
            {
                this.Refresh();
                return;
            }

            var folders = new Dictionary<string, string>();

            var processes = files
                .SelectMany(path => new string[] { path, PathIO.GetParentPath(path) });

            foreach (var p in processes)
            {
                folders[p.ToLower()] = p;
            }

            // Only the list tabs drop the paths. The tree is left unchanged here.
            foreach (var tab in this.docpanel.Children)
            {
                (tab.Content as ObmeLix.UI.Mutex.Panel.MutexListPanel)?.Remove(folders.Values);
            }
        }

        /// <summary>
        /// リロード
        /// </summary>
        static public void Refresh(DependencyObject uictrl)
        {
            (Utility.GetWindow(uictrl) as MutexWindow)?.Refresh();
        }

        /// <summary>
        /// ファイルの更新
        /// </summary>
        static public void Refresh(DependencyObject uictrl, IEnumerable<string> files)
        {
            (Utility.GetWindow(uictrl) as MutexWindow)?.Refresh(files);
        }

        /// <summary>
        /// ファイルの削除
        /// </summary>
        static public void Remove(DependencyObject uictrl, IEnumerable<string> files)
        {
            (Utility.GetWindow(uictrl) as MutexWindow)?.Remove(files);
        }

        /// <summary>
        /// ツールバーの更新
        /// </summary>
        public void UpdateToolBar()
        {
            var viewmodel = this.DataContext as MutexWindowModel;
            if (viewmodel == null) return;

            // Raising these names makes the bindings re-read the computed properties of
            // MutexWindowModel for the current tab.
            viewmodel.RaisePropertyChanged("BackwardVisibility");
            viewmodel.RaisePropertyChanged("OneLvUpVisibility");

            viewmodel.RaisePropertyChanged("IsNotCurrentRecycle");
            viewmodel.RaisePropertyChanged("IsNotCurrentRoot");
        }

        /// <summary>
        /// 戻るボタン
        /// </summary>
        private void Backward_Button_Click(object sender, RoutedEventArgs e)
        {
            var panel = this.CurrentListPanel;
            if (panel == null) return;

            var current_item = panel.CurrentItem;
            if (current_item == null)
                return;
            // Back works only while a search result is shown. It moves to the panel's BackwardItem
            // through Move.
            if (current_item.IsSearch == false)
                return;

            var previous_item = panel.BackwardItem;
            if (previous_item == null) return;

            this.Move(previous_item);
        }

        /// <summary>
        /// 上へボタン
        /// </summary>
        private void OneLvUp_Button_Click(object sender, RoutedEventArgs e)
        {
            var panel = this.CurrentListPanel;
            if (panel == null) return;

            var current_item = panel.CurrentItem;
            if (current_item == null)
                return;
            // Up is disabled for the recycle bin and for search results, and also when the item
            // has no parent.
            if (current_item.IsRecycle == true || current_item.IsSearch == true)
                return;

            var parent_item = current_item.Parent;
            if (parent_item == null) return;

            this.Move(parent_item);
        }

        /// <summary>
        /// 更新ボタン
        /// </summary>
        private void Refresh_Button_Click(object sender, RoutedEventArgs e)
        {
            // The settings are reloaded before refreshing, and a failed load is ignored here.
            TLSetting.Load();

            this.Refresh();
        }

        /// <summary>
        /// 検索テキストボックス
        /// </summary>
        private void SearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            try
            {
                // The check-out-only box counts only while it is enabled.
                var CheckoutOnly = (this.checkoutOnly.IsEnabled && (this.checkoutOnly.IsChecked ?? false));

                var panel = this.CurrentListPanel;
                // The search starts from the current tab's item, which is null when no tab is
                // open. It is shown like any other item through ShowListTab.
                this.ShowListTab(new ObmeLix.Core.Manager.MutexSearch(this, panel?.CurrentItem,
                    this.searchTextBox.Text, CheckoutOnly));
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(this, ex.Message);
            }
        }

        private void SearchUnCheckin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var CheckoutOnly = (this.checkoutOnly.IsEnabled && (this.checkoutOnly.IsChecked ?? false));

                var panel = this.CurrentListPanel;
                // Same as the text search, except for the extra true argument passed to
                // MutexSearch.
                this.ShowListTab(new MutexSearch(this, panel?.CurrentItem,
                    this.searchTextBox.Text, CheckoutOnly, true));
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(this, ex.Message);
            }
        }


        /// <summary>
        /// タブのタイトル
        /// </summary>
        private string GetTabTitle(MutexItem item)
        {
            // The format right-aligns the name in at least 15 characters, so "abc" becomes 12
            // spaces followed by "abc". Longer names are left as they are.
            if (item == null) return string.Empty;
            else return string.Format("{0, 15}", item.Name);
        }

        /// <summary>
        /// ListViewから選択中のアイテムを取得する
        /// </summary>
        public IEnumerable<MutexItem> GetSelectValidItems(bool fileonly)
        {
            var tabitem = this.docpanel.SelectedContent;
            if (tabitem != null)
            {
                var panel = tabitem.Content as ObmeLix.UI.Mutex.Panel.MutexListPanel;
                if (panel != null)
                {
                    var validitems = panel.SelectValidItems;
                    if (validitems != null)
                    {
                        // With fileonly, an array is returned even when it is empty. Without it,
                        // an empty selection returns null.
                        if (fileonly)
                        {
                            return validitems.Where(item => !item.IsFolder).ToArray();
                        }
                        else if (validitems.Count() > 0)
                        {
                            return validitems;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// TreeViewから選択中のアイテムを取得する
        /// </summary>
        public MutexItem[] GetSelectedTreeNode()
        {
            // Always a one-element array, which holds null when nothing in the tree is selected.
            var item = this.tree.SelectItem;

            return new MutexItem[] { item };
        }

        /// <summary>
        /// 現在選択中のリストアイテムを取得する
        /// </summary>
        public MutexItem[] GetSelectedItems(bool fileonly = false)
        {
            // An empty list selection falls back to the tree's selected node.
            var items = GetSelectValidItems(fileonly);
            if ((items?.Count() ?? 0) > 0)
            {
                return items.ToArray();
            }
            else
                return this.GetSelectedTreeNode();
        }

        /// <summary>
        /// オプションボタン
        /// </summary>
        private void Setting_Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the settings dialog modally and refreshes the tree after it closes.
            var window = new ObmeLix.UI.Main.MainWindow(this);
            window.ShowDialog();

            this.tree.Refresh();
        }
    }

    /// <summary>
    /// ビューモデル
    /// </summary>
    public class MutexWindowModel : ViewModelBase
    {
        private MutexWindow window = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MutexWindowModel(MutexWindow window)
        {
            this.window = window;
        }

        /// <summary>
        /// ダウンロード
        /// </summary>
        public ICommand DownloadCommand
        {
            get
            {
                // The first lambda runs the command and the second decides whether it is enabled.
                // Execute opens DownloadWindow on the selection and refreshes only its
                // ProcessFiles, and only when the dialog returns true.
                return this.CreateCommand(i =>
                {
                    var items = this.window.GetSelectedItems();
                    if (items == null || items.Length == 0) return;

                    var win = new DownloadWindow(this.window, items);
                    var result = win.ShowDialog();
                    if (result ?? false)
                    {
                        this.window.Refresh(win.ProcessFiles);
                    }
                },
                i=>
                {
                    // Enabled only with an open tab whose current item is not the recycle bin, and
                    // with at least one selected item that allows download. Null items are
                    // skipped.
                    var panel = this.window.CurrentListPanel;
                    if (panel == null) return false;

                    var current_item = panel.CurrentItem;
                    if (current_item == null || current_item.IsRecycle == true)
                        return false;

                    var items = this.window.GetSelectedItems(false);
                    if (items == null || items.Length == 0) return false;
                    var downloaditems = items.Where(item => item?.IsEnableDownloadCommand ?? false);
                    return downloaditems.Count() > 0;
                });
            }
        }

        /// <summary>
        /// チェックアウト
        /// </summary>
        public ICommand CheckoutCommand
        {
            get
            {
                // Works like DownloadCommand, using CheckoutWindow and IsEnableCheckoutCommand.
                return this.CreateCommand(i =>
                {
                    var items = this.window.GetSelectedItems();
                    if (items == null || items.Length == 0) return;

                    var win = new CheckoutWindow(this.window, items);
                    var result = win.ShowDialog();
                    if (result ?? false)
                    {
                        this.window.Refresh(win.ProcessFiles);
                    }
                },
                i =>
                {
                    var panel = this.window.CurrentListPanel;
                    if (panel == null) return false;

                    var current_item = panel.CurrentItem;
                    if (current_item == null || current_item.IsRecycle == true)
                        return false;

                    var items = this.window.GetSelectedItems(false);
                    if (items == null || items.Length == 0) return false;
                    var checkoutitems = items.Where(item => item?.IsEnableCheckoutCommand ?? false);
                    return checkoutitems.Count() > 0;
                });
            }
        }

        /// <summary>
        /// チェックイン
        /// </summary>
        public ICommand CheckinCommand
        {
            get
            {
                // Works like DownloadCommand, using CheckinWindow and IsEnableCheckinCommand.
                return this.CreateCommand(i =>
                {
                    var items = this.window.GetSelectedItems();
                    if (items == null || items.Length == 0) return;

                    var win = new CheckinWindow(this.window, items);
                    var result = win.ShowDialog();
                    if (result ?? false)
                    {
                        this.window.Refresh(win.ProcessFiles);
                    }
                },
                i =>
                {
                    var panel = this.window.CurrentListPanel;
                    if (panel == null) return false;

                    var current_item = panel.CurrentItem;
                    if (current_item == null || current_item.IsRecycle == true)
                        return false;

                    var items = this.window.GetSelectedItems(false);
                    if (items == null || items.Length == 0) return false;
                    var checkinitems = items.Where(item => item?.IsEnableCheckinCommand ?? false);
                    return checkinitems.Count() > 0;
                });
            }
        }

        /// <summary>
        /// キャンセル
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                // Works like DownloadCommand, using CancelWindow with false as its third argument
                // and IsEnableCancelCheckoutCommand.
                return this.CreateCommand(i =>
                {
                    var items = this.window.GetSelectedItems();
                    if (items == null || items.Length == 0) return;

                    var win = new CancelWindow(this.window, items, false);
                    var result = win.ShowDialog();
                    if (result ?? false)
                    {
                        this.window.Refresh(win.ProcessFiles);
                    }
                },
                i =>
                {
                    var panel = this.window.CurrentListPanel;
                    if (panel == null) return false;

                    var current_item = panel.CurrentItem;
                    if (current_item == null || current_item.IsRecycle == true)
                        return false;

                    var items = this.window.GetSelectedItems(false);
                    if (items == null || items.Length == 0) return false;
                    var cancelitems = items.Where(item => item?.IsEnableCancelCheckoutCommand ?? false);
                    return cancelitems.Count() > 0;
                });
            }
        }

        /// <summary>
        /// 履歴
        /// </summary>
        public ICommand HistoryCommand
        {
            get
            {
                return this.CreateCommand(i =>
                {
                    try
                    {
                        var items = this.window.GetSelectValidItems(true);
                        // Needs exactly one selected file in the list. The tree selection is not
                        // used here, and a null selection also returns.
                        if (items?.Count() != 1) return;

                        var item = items.First();
                        if (item == null) return;

                        if (item.IsFolder == false)
                        {
                            var win = new MutexHistoryWindow(this.window, item);
                            win.ShowDialog();

                            // Refreshes by the item's LocalPath, whatever the dialog did.
                            this.window.Refresh(new string[] { item.LocalPath });
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(ex.ToString());
                        Message.ShowError(this.window, ex.Message);
                    }
                },
                i =>
                {
                    // Always enabled, because the execute lambda does its own filtering.
                    return true;
                });
            }
        }

        /// <summary>
        /// 戻る
        /// </summary>
        public Visibility BackwardVisibility
        {
            get
            {
                var item = this.window?.CurrentListPanel?.CurrentItem;
                if (item == null) return Visibility.Collapsed;
                // Hidden when there is no current item, and shown only for search results.
                return item.IsSearch ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 上へ
        /// </summary>
        public Visibility OneLvUpVisibility
        {
            get
            {
                var item = this.window?.CurrentListPanel?.CurrentItem;
                // With no current item, Up stays visible, which is the opposite of
                // BackwardVisibility.
                if (item == null) return Visibility.Visible;
                return !item.IsSearch ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public bool IsNotCurrentRecycle
        {
            get
            {
                var item = this.window?.CurrentListPanel?.CurrentItem;
                if (item == null) return false;
                // False when no tab or current item exists.
                return !(item is MutexRecycle);
            }
        }

        public bool IsNotCurrentRoot
        {
            get
            {
                var item = this.window?.CurrentListPanel?.CurrentItem;
                if (item == null) return false;
                // True only for a current item that is not a root, the recycle bin or a search
                // result. It is false when there is none.
                return (!(item is MutexRoot) && !(item is MutexRecycle) && !(item is MutexSearch));
            }
        }
    }
}
