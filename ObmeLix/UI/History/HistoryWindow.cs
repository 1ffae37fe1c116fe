/*
 * Shows the revision history of one file, as a chart of revision rectangles beside one list
 * document per history line. The constructors create a HistoryManager and call Initialize, which
 * loads the history for the path, restores the saved window size and position, loads the
 * AvalonDock layout, and then builds the chart and the list documents from the manager. RectItems
 * maps each Revision to its chart rectangle, and selection sync, style updates, blinking, restore
 * and delete all look rectangles up through it. The commands act on Revision objects, show a wait
 * cursor and reset it in finally. Closing saves the window geometry and the dock layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;
using ObmeLix.UI.History.Parts;

namespace ObmeLix.UI.History
{
    /// <summary>
    /// HistoryWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class HistoryWindow : Window
    {
        /// <summary>
        /// Created by both public constructors and reused by Reload and the commands; the protected
        /// constructor leaves it null, which is why IsCheckout checks for null.
        /// </summary>
        protected HistoryManager _manager = null;
        /// <summary>
        /// Filled through AddDictionary and cleared by Reload before the chart is rebuilt; lookups
        /// with the indexer throw KeyNotFoundException for a revision that has no rectangle.
        /// </summary>
        public Dictionary<Revision, HistoryRectangle> RectItems = new Dictionary<Revision, HistoryRectangle>();

        /// <summary>
        /// Leaves _manager null and does not call InitializeComponent, so a derived class has to do
        /// its own setup.
        /// </summary>
        protected HistoryWindow()
        {
        }

        /// <summary>
        /// Takes the owner as a Win32 handle for callers that have no WPF window; IntPtr.Zero
        /// leaves the window without an owner.
        /// </summary>
        public HistoryWindow(IntPtr hwnd, string path)
        {
            var helper = new WindowInteropHelper(this);
            if (hwnd != IntPtr.Zero) helper.Owner = hwnd;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _manager = new HistoryManager(typeof(Core.Database.History));
            Initialize(path);
        }

        /// <summary>
        /// Takes a WPF owner window instead of a handle, and keeps this window out of the taskbar.
        /// </summary>
        public HistoryWindow(Window parent, string path)
        {
            this.Owner = parent;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            _manager = new HistoryManager(typeof(Core.Database.History));
            Initialize(path);
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// The order matters: the history is loaded first, then the XAML components are created,
        /// the geometry is restored, and the dock layout is loaded. Loading the layout can replace
        /// SerchAnch, treeAnch, cmpAnch and docpanel through the callback, so the chart, the
        /// documents and the pane visibility are set only after that.
        /// </summary>
        protected void Initialize(string path)
        {
            //リビジョン管理クラスの作成
            _manager.Load(path);

            //ウィンドウ情報の初期化
            InitializeComponent();

            //前回起動時のウィンドウ状態に復帰
            this.Height = RegSettingData.HistoryHeight ?? this.Height;
            // Each saved value is nullable; when nothing was saved, ?? keeps the size or position
            // that came from XAML.
            this.Width = RegSettingData.HistoryWidth ?? this.Width;
            this.Left = RegSettingData.HistoryLeft ?? this.Left;
            this.Top = RegSettingData.HistoryTop ?? this.Top;

            //AvalonDockの読み込み
            TLSetting.LoadAvalonDock(ref dockingManager, ref docpanel, Serializer_LayoutSerializationCallback);
            // Setting this to null removes the context menu from the document tabs.
            dockingManager.DocumentContextMenu = null;

            chartpanel.Initialize(_manager);
            Initialize_DocPanel();
            // The compare pane starts hidden and the tree and search panes start shown, whatever
            // the loaded layout recorded.
            cmpAnch.IsVisible = false;
            treeAnch.IsVisible = true;
            SerchAnch.IsVisible = true;
        }

        /// <summary>
        /// AvalonDockが読み込み後、各領域のインスタンスを設定
        /// </summary>
        private void Serializer_LayoutSerializationCallback(object sender, Xceed.Wpf.AvalonDock.Layout.Serialization.LayoutSerializationCallbackEventArgs e)
        {
            // Runs for each element the layout serializer restores. Anchorables are matched to the
            // fields by ContentId and the fields are swapped for the restored instances, so later
            // IsVisible changes reach the objects that are actually on screen. Any exception is
            // shown to the user instead of stopping the load.
            try
            {
                if (e.Model is Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable)
                {
                    if (e.Model.ContentId == SerchAnch.ContentId)
                        SerchAnch = e.Model as Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable;
                    else if (e.Model.ContentId == treeAnch.ContentId)
                        treeAnch = e.Model as Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable;
                    else if (e.Model.ContentId == cmpAnch.ContentId)
                        cmpAnch = e.Model as Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable;
                }
                else if (e.Model is Xceed.Wpf.AvalonDock.Layout.LayoutDocument)
                {
                    // The pane that holds any restored LayoutDocument becomes docpanel, the target
                    // used by Add_Document and Refresh_DocPanel.
                    docpanel = e.Model.Parent as Xceed.Wpf.AvalonDock.Layout.LayoutDocumentPane;
                }
            }
            catch (Exception ex)
            {
                Message.ShowError(this, ex.Message);
            }
        }


        /// <summary>
        /// 現在の履歴情報を再読み込み
        /// </summary>
        public void Reload()
        {
            // Reloads from the manager's own path. RectItems is emptied before the chart is
            // initialized again, so the chart can register fresh rectangles without old entries
            // getting in the way.
            _manager.Load(_manager.Path);
            RectItems.Clear();
            chartpanel.Initialize(_manager);
        }

        public HistoryManager Manager { get { return _manager; } }

        #region 設定情報

        /// <summary>
        /// Each setting is read from TLSetting.User on every access. They are virtual, so a
        /// subclass can return other values.
        /// </summary>
        public virtual Color HistorySelectColor { get { return TLSetting.User.HistorySelectColor; } }
        public virtual Color HistoryMouseOverColor { get { return TLSetting.User.HistoryMouseOverColor; } }

        public virtual Color HistoryBranchColor { get { return TLSetting.User.HistoryBranchColor; } }
        public virtual Color HistoryHighlightColor { get { return TLSetting.User.HistoryHighlightColor; } }

        public virtual bool HistorySyncSelect { get { return TLSetting.User.HistorySyncSelect; } }

        public virtual int HistoryTotalCompareCount { get { return TLSetting.User.HistoryTotalCompareCount; } }

        public virtual int HistoryCompareTextCount { get { return TLSetting.User.HistoryCompareTextCount; } }

        public virtual bool HistoryShowCompare { get { return TLSetting.User.HistoryShowCompare; } }

        public virtual Color HistoryCompareDeleteColor { get { return TLSetting.User.HistoryCompareDeleteColor; } }
        public virtual Color HistoryCompareAddColor { get { return TLSetting.User.HistoryCompareAddColor; } }

        public virtual int HistoryCompareApp { get { return TLSetting.User.HistoryCompareApp; } }
        public virtual string HistoryCompareAppPath { get { return TLSetting.User.HistoryCompareAppPath; } }

        public virtual Color HistorySearchHighlightColor { get { return TLSetting.User.HistorySearchHighlightColor; } }
        public virtual Color HistorySearchHighlightBGColor { get { return TLSetting.User.HistorySearchHighlightBGColor; } }
        public virtual int HistorySearchCharCount { get { return TLSetting.User.HistorySearchCharCount; } }

        #endregion

        public bool IsCheckout
        {
            // False when there is no manager; otherwise true when the manager's status has the
            // eCheckout flag.
            get { return _manager != null ? _manager.Status.HasFlag(MutexStatus.eCheckout) : false; }
        }



        #region Document処理

        /// <summary>
        /// LayoutDocumentの初期化
        /// </summary>
        public void Initialize_DocPanel()
        {
            CreateLayoutDocument(_manager);
        }

        /// <summary>
        /// Rebuilds the documents: docked non-anchorable children are removed, documents in
        /// floating document windows are closed, and then one document per history line is created
        /// again. Nothing happens when docpanel is null.
        /// </summary>
        public void Refresh_DocPanel()
        {
            if (docpanel == null) return;

            //データが格納されているアイテムをすべてクローズ
            for (int i = docpanel.Children.Count - 1; i >= 0; i--)
            {
                if(docpanel.Children[i] is Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable)
                {
                    continue;
                }

                // The loop runs backwards so that RemoveAt does not shift the indexes still to be
                // visited.
                docpanel.Children.RemoveAt(i);
            }
          
            //フロート状態のアイテムをすべてクローズ
            for (int i = dockingManager.FloatingWindows.Count() - 1; i >= 0; i--)
            {
                // Only document floating windows are handled; an anchorable floating window casts
                // to null and is skipped.
                var content = dockingManager.FloatingWindows.ElementAt(i).Model as Xceed.Wpf.AvalonDock.Layout.LayoutDocumentFloatingWindow;
                if (content is null)
                {
                    continue;
                }
                
                for (int j = content.ChildrenCount - 1; j >= 0; j--)
                {
                    foreach (var child in content.Children)
                    {
                        Xceed.Wpf.AvalonDock.Layout.LayoutDocument doc = (Xceed.Wpf.AvalonDock.Layout.LayoutDocument)child;
                        if (doc != null)
                        {
                            doc.Close();
                        }
                    }
                }
            }

            Initialize_DocPanel();
        }

        /// <summary>
        /// Factory for the list view inside each document. It is virtual so a subclass can supply
        /// its own layout; here the Download button is collapsed.
        /// </summary>
        protected virtual ListViewDocumentLayout CreateListViewDocumentLayout(string path)
        {
            ListViewDocumentLayout doc = new ListViewDocumentLayout(this, path);
            doc.Download.Visibility = Visibility.Collapsed;
            return doc;
        }

        /// <summary>
        /// 履歴のDocumentを作成する
        /// </summary>
        /// <param name="manager"></param>
        public void CreateLayoutDocument(HistoryManager manager)
        {
            // Builds one non-closable, non-floatable document for the manager. Its list is an
            // ObservableCollection with one CompareData per revision, so Add_NewRevision can later
            // append rows. It then recurses into every branch manager that has at least one
            // revision, walking the revisions from last to first. Example: a main line r1..r3
            // where r3 has branch B with two revisions and r1 has branch C with none gives
            // documents for the main line and B (plus B's own non-empty branches), and C is
            // skipped.
            Xceed.Wpf.AvalonDock.Layout.LayoutDocument layout = new Xceed.Wpf.AvalonDock.Layout.LayoutDocument();
            //識別IDを元ファイルパスに設定
            layout.ContentId = manager.Path;
            layout.Title = manager.Name;
            layout.CanClose = false;
            layout.CanFloat = false;
            ObservableCollection<CompareData> list = new ObservableCollection<CompareData>();

            //履歴をすべて格納
            foreach (var item in manager.Items)
            {
                // Every row uses this window's DBClass, including rows in branch documents.
                var cd = new CompareData(this, item, _manager.DBClass);
                list.Add(cd);
            }

            //ドキュメントのアイテムを設定
            var view = CreateListViewDocumentLayout(manager.Path);
            view.listbox.ItemsSource = list;
            view.path.Text = manager.Path;
            layout.Content = view;

            // Add_Document does nothing when docpanel is null, so in that case the document is
            // built but never shown.
            Add_Document(layout);

            //分岐リビジョンを再帰呼び出して生成
            for (int i = manager.Items.Count - 1; i >= 0; i--)
            {
                var rev = manager.Items[i];
                if (rev.Branches.Count <= 0)
                {
                    continue;
                }

                foreach (var item in rev.Branches)
                {
                    if (item.Items.Count <= 0)
                    {
                        continue;
                    }

                    CreateLayoutDocument(item);
                }
            }
        }

        /// <summary>
        /// Finds the docked document whose list view FilePath equals the path of the revision's
        /// owner, appends one CompareData row to its collection, and stops at that match.
        /// </summary>
        public void Add_NewRevision(Revision rev)
        {
            foreach (var item in docpanel.Children)
            {
                if (docpanel == null)
                {
                    continue;
                }

                if (!(item.Content is ListViewDocumentLayout content)) return;

                if (content.FilePath != rev.Owner.Path)
                {
                    continue;
                }

                if (!(content.listbox.ItemsSource is ObservableCollection<CompareData> collection)) return;

                CompareData cd = new CompareData(this, rev, _manager.DBClass);
                collection.Add(cd);
                break;
            }
        }

        /// <summary>
        /// Appends the document to the docked document pane, or does nothing if no pane was found
        /// when the layout loaded.
        /// </summary>
        public void Add_Document(Xceed.Wpf.AvalonDock.Layout.LayoutDocument doc)
        {
            if (docpanel == null)
            {
                return;
            }

            docpanel.Children.Add(doc);
        }

        #endregion

        #region Rectangle操作


        /// <summary>
        /// Inserts rectangles for the new branch into the chart next to the source rectangle, then
        /// opens a list document for the branch's manager.
        /// </summary>
        public void Add_NewBranchItems(HistoryRectangle source, HistoryManager hm)
        {
            chartpanel.Insert_NewBranchRectitems(source, hm);
            //新しくドキュメントアイテムを作成する
            CreateLayoutDocument(hm);
        }

     
        #region 管理用辞書

        /// <summary>
        /// 辞書に追加
        /// </summary>
        /// <param name="rev"></param>
        /// <param name="rect"></param>
        public virtual void AddDictionary(Revision rev, HistoryRectangle rect)
        {
            // Null arguments are ignored. The download control is collapsed even for a duplicate,
            // but for a revision that is already registered the first rectangle stays in the
            // dictionary.
            if (rev == null || rect == null)
            {
                return;
            }

            rect.Download.Visibility = Visibility.Collapsed;

            if (!RectItems.ContainsKey(rev))
            {
                RectItems.Add(rev, rect);
            }
        }

        #endregion
        #endregion

        #region 履歴操作

        /// <summary>
        /// Opens the revision's backup file through Utility.OpenApplication; on failure the
        /// recorded error is shown. The cursor is reset in finally even when an exception escapes.
        /// </summary>
        public virtual void Show_Command(Revision rev)
        {
            try
            {
                Utility.SetCursor(this, Cursors.Wait);
                if (!Utility.OpenApplication(rev.BackupPath))
                {
                    Error.Show();
                }
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }
       
        public virtual void Download_Command(Revision rev)
        {
        }

        /// <summary>
        /// Needs exactly two selected rectangles; three selected, for example, gives the error
        /// message. The two revisions come in dictionary order, and the compare panel is made the
        /// active content before it loads them.
        /// </summary>
        public virtual void Compare_Command()
        {
            try
            {
                var selected = SelectedRectItems;
                if (selected.Count != 2)
                {
                    Message.ShowError(this, "比較する為には、2つの履歴を選択してください");
                    return;
                }

                Utility.SetCursor(this, Cursors.Wait);
                dockingManager.ActiveContent = comparePanel;
                if (!comparePanel.Load(selected[0].Rev, selected[1].Rev))
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Message.ShowError(this, e.Message);
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }

        /// <summary>
        /// Needs a rectangle with a revision and a history window to own the save dialog. The
        /// dialog runs later through BeginInvoke, after the current dispatcher work finishes. The
        /// default extension is the revision's Ext without its leading dots, so ".txt" is passed as
        /// "txt".
        /// </summary>
        public virtual void Branch_Command(HistoryRectangle rect)
        {
            if (rect == null || rect.Rev == null) return;
            var histwin = UtilityEx.GetHistoryWindow(this);
            if (histwin == null) return;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    string dir = PathIO.GetParentPath(rect.Rev.Path);
                    string title = "分岐先のファイル名を付けて保存してください";
                    string save = string.Empty;
                    if (UtilityEx.ShowFileSaveDialog(histwin, title, dir, rect.Rev.Ext.TrimStart(new char[] { '.' }), out save))
                    {
                        Utility.SetCursor(this, Cursors.Wait);

                        if (string.IsNullOrEmpty(save)) return;

                        //監視対象フォルダの場合は復元データからコピー
                        if (TLSetting.HistoryDir.Exists(save))
                        {
                            // Inside the history folder, the backup is copied only over an
                            // existing file that also has a master record in the database; any
                            // other target in that folder is left as it is. A successful copy sets
                            // the file's attributes to Normal.
                            if (PathIO.ExistsFile(save) && Core.Manager.HistoryManager.ExistMaster(histwin.Manager.DBClass, save))
                            {
                                //コピー先のファイルを上書きコピー
                                if (PathIO.CopyFileWithUI(rect.Rev.BackupPath, save))
                                {
                                    // ファイル属性を「通常」に変更
                                    File.SetAttributes(save, FileAttributes.Normal);
                                }
                            }
                        }
                        else
                        {
                            Message.ShowError(this, "履歴管理外フォルダへのコピーは未実装");
                        }

                    }
                }
                catch (Exception e)
                {
                    Message.ShowError(this, e.Message);
                }
                finally
                {
                    Utility.SetCursor(this, null);
                }
            }));
        }

        /// <summary>
        /// Returns without a message when the owner has no last revision. The rectangle is looked
        /// up before Restore runs, so an unregistered revision throws and is reported before
        /// anything is restored. On success the chart gets a rectangle for the new revision and the
        /// matching list gets a new row.
        /// </summary>
        public virtual void Restore_Command(Revision sourcerev)
        {
            try
            {
                var lastrev = sourcerev.Owner.LastRevision;
                if (lastrev == null)
                    return;
                Utility.SetCursor(this, Cursors.Wait);

                //RectangleItemの設定
                var rect = RectItems[sourcerev];

                var newrev = sourcerev.Restore();
                if (newrev == null)
                {
                    Message.ShowError(this, string.Format("選択したファイルの復元に失敗しました。\n {0}", sourcerev.Path));
                    return;
                }

                chartpanel.Add_RestoreRectitem(rect, newrev);

                Add_NewRevision(newrev);
            }
            catch (Exception e)
            {
                Message.ShowError(this, e.Message);
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }

        /// <summary>
        /// Asks for confirmation first. Error.Init runs before the loop so that the text shown for
        /// each failed revision, with its date in yyyy/MM/dd HH:mm:ss form, comes from this run. A
        /// failure does not stop the loop, and the whole window is refreshed afterwards.
        /// </summary>
        public virtual void Delete_Command()
        {
            try
            {
                //実行する？
                if (!Message.ShowQuestion(this, "選択されている全ての履歴を削除します。よろしいですか？", false))
                    return;

                Utility.SetCursor(this, Cursors.Wait);
                Error.Init();

                foreach (var rect in SelectedRectItems)
                {
                    if (!rect.Rev.Delete())
                    {
                        Message.ShowError(this, string.Format("{0}の履歴の削除に失敗しました。\n{1}", rect.Rev.Date.ToString("yyyy/MM/dd HH:mm:ss"), Error.GetMessageText(true)));
                    }
                }

                RefreshHistoryWindow();
            }
            catch (Exception e)
            {
                Message.ShowError(this, e.Message);
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }
        #endregion


        /// <summary>
        /// Re-applies the rectangle's style for the revision, and throws KeyNotFoundException if
        /// the revision has no rectangle.
        /// </summary>
        public void RectStyleChange(Revision selrev)
        {
            var rect = RectItems[selrev];
            rect.UpdateStyle();
        }

        /// <summary>
        /// Looks in the floating windows for a document whose list view belongs to the revision's
        /// owner path, returns the first one found, and returns null when there is none.
        /// </summary>
        public LayoutDocument GetFloatingListViewDocument(Revision rev)
        {
            //フロート状態の時はフロートウィンドウから検索
            foreach (var window in dockingManager.FloatingWindows)
            {
                // Only document floating windows are searched. An anchorable floating window casts
                // to null and is skipped.
                var model = window.Model as Xceed.Wpf.AvalonDock.Layout.LayoutDocumentFloatingWindow;
                if (model == null) continue;
                foreach (var content in model.Children)
                {
                    var lc = (LayoutContent)content;
                    if (!(lc is LayoutDocument doc)) continue;
                    if (!(doc.Content is ListViewDocumentLayout ldoc)) continue;
                    if (ldoc.FilePath != rev.Owner.Path) continue;
                    return doc;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the selection of every docked list view by setting SelectedIndex to -1; floating
        /// documents are not touched.
        /// </summary>
        public void Clear_ListViewSelected()
        {
            //ドキュメントに表示しているすべてのListViewの選択を解除
            foreach (var item in docpanel.Children)
            {
                if (!(item is LayoutDocument litem))
                {
                    continue;
                }
                if (!(litem.Content is ListViewDocumentLayout content))
                {
                    continue;
                }

                content.listbox.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Returns null when there is no pane. A selected document that matches the owner path is
        /// returned as it is. Otherwise the first matching docked document is made active and
        /// selected before it is returned, which brings it to the front.
        /// </summary>
        public LayoutDocument GetDockingListViewDocument(Revision rev)
        {
            if (docpanel == null) return null;

            //選択されているアイテムがある場合はそれを返す
            if (docpanel.SelectedContent is LayoutDocument doc)
            {
                var content = doc.Content as ListViewDocumentLayout;
                if (content.FilePath == rev.Owner.Path)
                {
                    return doc;
                }
            }

            //ドッキング状態のデータは、ドキュメントから直接取得
            foreach (var item in docpanel.Children)
            {              
                if (!(item is LayoutDocument ldoc))
                {
                    continue;
                }
                if (!(ldoc.Content is ListViewDocumentLayout ldci))
                {
                    continue;
                }
                if (ldci.FilePath != rev.Owner.Path)
                {
                    continue;
                }
                ldoc.IsActive = true;
                ldoc.IsSelected = true;
                return ldoc;
            }
            return null;
        }

        #region 複数リストビューアイテムの選択

        /// <summary>
        /// Acts only on revisions whose IsSelected and IsSelecting differ; revisions where the two
        /// already agree are skipped. Removals run before additions. For each revision it sets
        /// IsSelecting, adds or removes the matching list rows in its docked document, and restyles
        /// the revision's rectangle, which must be in RectItems.
        /// </summary>
        public void SelectRevision(List<Revision> addrevs, List<Revision> removerevs)
        {
            if (removerevs != null && removerevs.Count > 0)
            {
                foreach (Revision rev in removerevs)
                {
                    if (rev.IsSelected != rev.IsSelecting)
                    {
                        rev.IsSelecting = false;
                        var LayoutDoc = GetDockingListViewDocument(rev);
                        if (LayoutDoc != null)
                        {
                            var listview = LayoutDoc.Content as ListViewDocumentLayout;
                            if (listview != null)
                            {
                                foreach (CompareData item in listview.listbox.Items)
                                {
                                    // Loops over Items and removes from SelectedItems, a different
                                    // collection, so the loop is not disturbed by the removal.
                                    if (item.GetRevision == rev) listview.listbox.SelectedItems.Remove(item);
                                }
                            }
                        }

                        RectItems[rev].UpdateStyle();
                    }
                }

            }
            if (addrevs != null && addrevs.Count > 0)
            {
                foreach (Revision rev in addrevs)
                {
                    if (rev.IsSelected != rev.IsSelecting)
                    {
                        rev.IsSelecting = true;
                        var LayoutDoc = GetDockingListViewDocument(rev);
                        if (LayoutDoc != null)
                        {
                            var listview = LayoutDoc.Content as ListViewDocumentLayout;
                            if (listview != null)
                            {
                                for (int i = 0; i < listview.listbox.Items.Count; i++)
                                {
                                    if (!(listview.listbox.Items[i] is CompareData item)) continue;
                                    if (item.GetRevision == rev)
                                    {
                                        if (!listview.listbox.SelectedItems.Contains(item))
                                        {
                                            listview.listbox.SelectedItems.Add(item);
                                            // Only the first matching row that is not yet selected
                                            // is added.
                                            break;
                                        }
                                    }
                                }

                                // Scrolls the list view to bring the selection into view.
                                listview.MoveScrollPosition();
                            }
                        }

                        if (HistorySyncSelect)
                        {
                            // When synchronised selection is on, the chart also scrolls to the
                            // revision's rectangle.
                            chartpanel.MoveHistoryRectanglePosition(RectItems[rev]);
                        }

                        RectItems[rev].UpdateStyle();
                    }
                }

            }
        }

        #endregion



        /// <summary>
        /// Puts the window on top and activates it, then clears Topmost after 500 ms. The delay
        /// runs on the thread pool and Dispatcher.Invoke brings the change back to the UI thread
        /// that owns the window. The try only covers starting the task.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Topmost = true;
                Activate();
                System.Threading.Tasks.Task.Run(async () =>
                {
                    await System.Threading.Tasks.Task.Delay(500);
                    this.Dispatcher.Invoke(() =>
                    {
                        Topmost = false;
                    });
                });
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Message.ShowError(this, ex.Message);
            }
        }

        /// <summary>
        /// Saves size and position for the next Initialize. If saving the dock layout fails the
        /// error is shown, but closing is not cancelled.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            RegSettingData.HistoryHeight = this.Height;
            RegSettingData.HistoryWidth = this.Width;
            RegSettingData.HistoryLeft = this.Left;
            RegSettingData.HistoryTop = this.Top;

            if (!TLSetting.SaveAvalonDock(dockingManager))
            {
                Error.Show(this);
            }
        }

        #region プロパティ

        /// <summary>
        /// Built anew on every access from the revisions flagged IsSelected, in dictionary order.
        /// </summary>
        public List<HistoryRectangle> SelectedRectItems
        {
            get { return RectItems.Values.Where(item => item.Rev.IsSelected).ToList(); }
        }
        #endregion

        /// <summary>
        /// Calls Blink on every rectangle that has a revision, with true for the one whose ID
        /// matches revitem and false for the rest, so only that rectangle blinks. A null revitem
        /// returns at once.
        /// </summary>
        public bool Blink(Revision revitem)
        {
            if (revitem == null)
                return false;

            foreach (var rect in RectItems.Values)
            {
                var rev = rect.Rev;
                if (rev == null)
                    continue;
                rect.Blink(rev.EqualID(revitem));
            }
            return false;
        }
        /// <summary>
        /// Turning Topmost on and then off brings the window forward each time it is activated
        /// without leaving it on top.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            Topmost = true;
            Topmost = false;
        }

        private void Refresh_Button_Click(object sender, RoutedEventArgs e)
        {
            RefreshHistoryWindow();
        }

        /// <summary>
        /// Clears search results, refreshes the chart, then rebuilds the documents. Any exception
        /// is shown and the cursor is always reset.
        /// </summary>
        public void RefreshHistoryWindow()
        {
            try
            {
                //検索窓を開いていたら、検索結果を解除する
                searchPanel.ClearSearchResult();

                //履歴の再読込み
                chartpanel.Refresh();

                //ドキュメントウィンドウの再読込み
                Refresh_DocPanel();
            }
            catch (Exception e)
            {
                Message.ShowError(this, e.Message);
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }

        /// <summary>
        /// Opens the settings window modally, owned by this window, and reloads the settings after
        /// it closes.
        /// </summary>
        private void Setting_Button_Click(object sender, RoutedEventArgs e)
        {
            var win = new Main.MainWindow(this);
            win.ShowDialog();
            TLSetting.Load();
        }

        /// <summary>
        /// Cancels hiding, so panes cannot be hidden from their own controls; visibility changes
        /// only through the menu handlers below.
        /// </summary>
        private void AnchContent_Hiding(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
        }        

        /// <summary>
        /// Shows or hides the tree pane to match the menu item's check state; nothing happens when
        /// the sender is not a MenuItem or the pane is null.
        /// </summary>
        private void TreeVisible_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
            {
                return;
            }
            if (treeAnch == null)
                return;
          
            treeAnch.IsVisible = item.IsChecked;
        }

        private void CompareVisible_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
            {
                return;
            }

            if (cmpAnch == null)
                return;

            cmpAnch.IsVisible = item.IsChecked;

        }

        private void SearchVisible_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
            {
                return;
            }

            if (SerchAnch == null)
                return;

            SerchAnch.IsVisible = item.IsChecked;
        }
    }
}
