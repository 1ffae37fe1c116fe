/*
 * File list panel of the mutex window. Its model holds the folder shown, the folder a search
 * started from, and the rows. Load switches the folder, and Refresh rebuilds every row from the
 * item's folders and then its files, running a search inside a SearchWindow dialog. Refresh with
 * paths and Remove update single rows after commands. ShowCommand opens the read-only and restore
 * dialogs and then has the window refresh the processed files. Columns come from TLSetting.Headers
 * at construction and are written back by SaveColumnHeaders.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;

namespace ObmeLix.UI.Mutex.Panel
{
    /// <summary>
    /// MutexListPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class MutexListPanel : UserControl
    {
        /// <summary>
        /// 列見出しの設定（TLSetting.Headers）のプロパティ名 → 列の見出しと項目のプロパティ
        /// </summary>
        private static readonly Dictionary<string, string[]> Columns = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { Const.Properties.FileName, new string[] { "名前", "Name" } },
            { Const.Properties.DateModified, new string[] { "更新日時", "DateModified" } },
            { Const.Properties.Size, new string[] { "サイズ", "Size" } },
            { Const.Properties.MutexUser, new string[] { "ユーザー名", "UserName" } },
            { Const.Properties.MutexComment, new string[] { "コメント", "Comment" } },
            { Const.Properties.ItemFolderPathDisplay, new string[] { "フォルダー", "FolderPath" } },
        };

        /// <summary>
        /// The model must be set before Load, which returns at once without it, and the columns are
        /// built before the first rows are read.
        /// </summary>
        public MutexListPanel(MutexItem item)
        {
            InitializeComponent();

            this.DataContext = new MutexListPanelModel();
            this.LoadColumnHeaders();
            this.Load(item);
        }

        /// <summary>
        /// 表示中のフォルダー
        /// </summary>
        public MutexItem CurrentItem
        {
            // Null when there is no model, or before any folder has been loaded.
            get { return (this.DataContext as MutexListPanelModel)?.Current; }
        }

        /// <summary>
        /// 検索を始めたフォルダー
        /// </summary>
        public MutexItem BackwardItem
        {
            get { return (this.DataContext as MutexListPanelModel)?.Backward; }
        }

        /// <summary>
        /// 選択中の管理されたアイテム
        /// </summary>
        public MutexItem[] SelectValidItems
        {
            // Only rows whose item IsValid are returned; with nothing selected the result is an
            // empty array.
            get { return this.listview.SelectedItems.OfType<MutexListItem>().Select(row => row.Item).Where(item => item.IsValid).ToArray(); }
        }

        /// <summary>
        /// 全て選択
        /// </summary>
        public void AllSelect()
        {
            this.listview.SelectAll();
        }

        /// <summary>
        /// 指定のアイテムを選択する
        /// </summary>
        public void Select(MutexItem item)
        {
            var viewmodel = this.DataContext as MutexListPanelModel;
            if (viewmodel == null || item == null) return;

            // Matches on the server path; when the item is not one of the rows shown, for example
            // a file in a subfolder, nothing is selected or scrolled.
            var row = viewmodel.Items.FirstOrDefault(i => i.Item.EqualPath(item.ServerPath));
            if (row == null) return;

            this.listview.SelectedItem = row;
            this.listview.ScrollIntoView(row);
        }

        /// <summary>
        /// フォルダー（検索結果、ごみ箱）を表示する
        /// </summary>
        /// <remarks>A search keeps the item it was started from, for the back button.</remarks>
        public void Load(MutexItem item)
        {
            var viewmodel = this.DataContext as MutexListPanelModel;
            if (viewmodel == null || item == null) return;

            // Only entering a search records Backward. Moving to a normal folder leaves it
            // unchanged, and a search started from a search result records that earlier result.
            if (item.IsSearch)
            {
                viewmodel.Backward = viewmodel.Current;
            }
            viewmodel.Current = item;

            // The rows are read again even when the same item is loaded a second time.
            this.Refresh();
        }

        /// <summary>
        /// Reads the folders and files of the current item again. A search walks the folders below
        /// it, so it runs in the progress window.
        /// </summary>
        public void Refresh()
        {
            var viewmodel = this.DataContext as MutexListPanelModel;
            var item = viewmodel?.Current;
            if (item == null) return;

            try
            {
                Utility.SetCursor(this, Cursors.Wait);

                List<MutexListItem> rows = null;
                // Rows list the folders first and then the files. The lambda writes the captured
                // variable, so both branches fill the same list.
                Action load = () => rows = item.GetFolders().Concat(item.GetFiles()).Select(i => new MutexListItem(i)).ToList();
                if (item.IsSearch)
                {
                    // The dialog gets the load as its work and is shown modally; if rows is never
                    // set, the fallback below gives an empty list.
                    new SearchWindow(Window.GetWindow(this), "検索", worker => load()).ShowDialog();
                }
                else
                {
                    load();
                }

                // A new collection replaces the old one rather than clearing it, and the Items
                // setter raises a change so the list rebinds.
                viewmodel.Items = new ObservableCollection<MutexListItem>(rows ?? new List<MutexListItem>());
            }
            finally
            {
                // The cursor is reset even on an exception, but the toolbar update after this
                // block is then skipped because the exception propagates.
                Utility.SetCursor(this, null);
            }

            (Window.GetWindow(this) as MutexWindow)?.UpdateToolBar();
        }

        /// <summary>
        /// ファイルの更新
        /// </summary>
        /// <remarks>
        /// The folder shown is read again when it is one of the paths; otherwise only the rows of
        /// the paths read their state again (a search is not run again).
        /// </remarks>
        public void Refresh(IEnumerable<string> paths)
        {
            var viewmodel = this.DataContext as MutexListPanelModel;
            var item = viewmodel?.Current;
            if (item == null) return;

            // A search result is never rebuilt here, since that would run the search again. When
            // the shown folder itself is among the paths, the whole list is read again.
            if (!item.IsSearch && paths.Any(path => item.EqualPath(path)))
            {
                this.Refresh();
                return;
            }

            // Otherwise each row matching any path reads its own state again; files new to the
            // folder are not added as rows.
            foreach (var row in viewmodel.Items.Where(row => paths.Any(path => row.Item.EqualPath(path))))
            {
                row.Refresh();
            }
        }

        /// <summary>
        /// ファイルの削除
        /// </summary>
        public void Remove(IEnumerable<string> paths)
        {
            var viewmodel = this.DataContext as MutexListPanelModel;
            if (viewmodel == null) return;

            // ToList takes the matches first, because removing from the collection while the Where
            // query is still enumerating it throws.
            foreach (var row in viewmodel.Items.Where(row => paths.Any(path => row.Item.EqualPath(path))).ToList())
            {
                viewmodel.Items.Remove(row);
            }
        }

        /// <summary>
        /// The columns follow TLSetting.Headers (order and width), after the status column.
        /// </summary>
        private void LoadColumnHeaders()
        {
            var view = this.listview.View as GridView;
            if (view == null) return;

            // The settings are read again for each panel built, before the columns are created
            // from them.
            TLSetting.LoadColumnHeaders();

            // The status column always comes first with a fixed width of 150 and is not in
            // Columns, so SaveColumnHeaders skips it.
            view.Columns.Add(CreateColumn("状態", "Status", 150));
            // Entries are ordered by their integer key, which SaveColumnHeaders writes as 0, 1, 2
            // in display order. Names missing from Columns, and null names (turned into an empty
            // string), are skipped. For example, keys {1: Size, 0: Name} give Name, then Size.
            foreach (var info in TLSetting.Headers.DefalutHeaders.OrderBy(pair => pair.Key).Select(pair => pair.Value))
            {
                string[] column;
                if (Columns.TryGetValue(info.CanonicalName ?? string.Empty, out column))
                {
                    view.Columns.Add(CreateColumn(column[0], column[1], info.Width));
                }
            }
        }

        private static GridViewColumn CreateColumn(string header, string property, double width)
        {
            var column = new GridViewColumn();
            // Tag holds the bound property name so that SaveColumnHeaders can map the column back
            // to its setting name.
            column.Header = new GridViewColumnHeader() { Content = header, Tag = property };
            column.DisplayMemberBinding = new Binding(property);
            column.Width = width;
            return column;
        }

        /// <summary>
        /// 列見出しの順番と幅を保存する
        /// </summary>
        /// <remarks>The width for the SOLIDWORKS task pane, which shares the setting, is kept.</remarks>
        public void SaveColumnHeaders()
        {
            var view = this.listview.View as GridView;
            if (view == null) return;

            // The old entries are captured before the dictionary is replaced, so that their task
            // pane widths can be carried over.
            var olds = TLSetting.Headers.DefalutHeaders.Values.ToList();
            var headers = new DictionaryEx<int, ColumnHeaderInfo>();
            foreach (var column in view.Columns)
            {
                var property = (column.Header as GridViewColumnHeader)?.Tag as string;
                // A reverse lookup by bound property; for the status column no pair matches, the
                // default pair's Key is null, and the column is skipped.
                var name = Columns.FirstOrDefault(pair => pair.Value[1] == property).Key;
                if (name == null) continue;

                var old = olds.FirstOrDefault(info => string.Compare(info.CanonicalName, name, true) == 0);
                // Keys follow the current order of view.Columns, which the GridView changes when
                // headers are dragged, and the width is the column's current width.
                headers.Add(headers.Count, new ColumnHeaderInfo(name, column.Width, old.WidthForSW));
            }

            // The whole dictionary is replaced, so any earlier entry whose name is not shown as a
            // column is dropped from the setting.
            TLSetting.Headers.DefalutHeaders = headers;
            TLSetting.SaveColumnHeaders();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A tab brought to the front is loaded again, so the toolbar follows the tab shown.
            (Window.GetWindow(this) as MutexWindow)?.UpdateToolBar();
        }

        /// <summary>
        /// フォルダーのダブルクリックで移動
        /// </summary>
        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = (sender as ListViewItem)?.DataContext as MutexListItem;
            if (row == null || !row.Item.IsFolder) return;

            (Window.GetWindow(this) as MutexWindow)?.Move(row.Item);
        }

        /// <summary>
        /// 元に戻すは、ごみ箱の表示中のみ
        /// </summary>
        private void ListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Comparing with true makes a null current folder count as not the recycle bin, which
            // hides the menu.
            this.restoreMenu.Visibility = this.CurrentItem?.IsRecycle == true ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 読み取り専用の設定
        /// </summary>
        private void Readonly_Click(object sender, RoutedEventArgs e)
        {
            // False: the read-only command is offered only outside the recycle bin; elsewhere
            // ShowCommand returns silently.
            this.ShowCommand(false, (window, items) => new ReadonlyWindow(window, items));
        }

        /// <summary>
        /// 元に戻す（ごみ箱）
        /// </summary>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            // True: restore runs only while the recycle bin is shown, matching the menu's
            // visibility.
            this.ShowCommand(true, (window, items) => new RestoreWindow(window, items));
        }

        /// <summary>
        /// 選択中のアイテムのコマンド画面を開く（recycle: ごみ箱の表示中か）
        /// </summary>
        private void ShowCommand(bool recycle, Func<MutexWindow, MutexItem[], BaseCommandWindow> create)
        {
            var window = Window.GetWindow(this) as MutexWindow;
            if (window == null) return;

            var current = this.CurrentItem;
            // Nothing happens when the folder shown is in a different recycle state from the one
            // the command expects.
            if (current == null || current.IsRecycle != recycle) return;

            // The selection comes from the window's GetSelectValidItems(false), not from this
            // panel directly; null means there is nothing to run.
            var items = window.GetSelectValidItems(false);
            if (items == null) return;

            try
            {
                var win = create(window, items.ToArray());
                var result = win.ShowDialog();
                // A null dialog result counts as not done; only true refreshes the files the
                // dialog reports in ProcessFiles.
                if (result ?? false)
                {
                    window.Refresh(win.ProcessFiles);
                }
            }
            catch (Exception ex)
            {
                // Errors from creating or showing the dialog, or from the refresh, are logged and
                // shown over the window instead of propagating.
                Log.WriteLine(ex.ToString());
                Message.ShowError(window, ex.Message);
            }
        }
    }
}
