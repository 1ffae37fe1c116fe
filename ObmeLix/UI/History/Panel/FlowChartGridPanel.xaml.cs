/*
 * Draws revision history as a grid of HistoryRectangle items, with connecting Path lines on a
 * canvas. Create_Rectitems walks a HistoryManager's items from last to first and adds a pair of
 * columns per manager. It recurses into every non-empty branch and records restored revisions and
 * branch/parent pairs. CreateHistoryLine then draws next, branch and restore lines from those
 * lists and the window's RectItems dictionary. Insert_NewBranchRectitems and Add_RestoreRectitem
 * each add one item later: they shift or grow the grid, call UpdateLayout, then draw the new
 * lines. Refresh clears all of this, calls the window's Reload and draws the lines again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;

using ObmeLix.Common;
using ObmeLix.Setting;
using ObmeLix.Core.Manager;
using ObmeLix.UI.History.Parts;

namespace ObmeLix.UI.History.Panel
{
    /// <summary>
    /// FlowChartGridPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class FlowChartGridPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Each manager takes two grid columns (80 and 120 pixels, from Add_NewColumn), so column
        /// shifts and offsets move by this count.
        /// </summary>
        private const int PanelCnt = 2; // スタックパネル

        // ################################################################
        #region フィールド
        public Revision SelStartRev = null;

        /// <summary>
        /// When set, MoveHistoryRectanglePosition leaves the scroll position alone.
        /// </summary>
        public bool ClickedRect = false;

        /// <summary>
        /// 履歴ライン再検索用
        /// </summary>
        private List<Revision> restoreLineList = new List<Revision>();
        /// <summary>
        /// Pairs of (first revision of a branch, revision it branches from), used by
        /// CreateHistoryLine.
        /// </summary>
        public List<KeyValuePair<Revision, Revision>> branchLines = new List<KeyValuePair<Revision, Revision>>();
        #endregion

        // ################################################################
        #region オーバーライド
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FlowChartGridPanel()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// 初期化
        /// </summary>
        public void Initialize(HistoryManager manager)
        {
            // The main history starts at row 0; each branch starts on its parent's row.
            Create_Rectitems(manager, 0);
        }

        public void Create_Rectitems(HistoryManager manager, int row)
        {
            var window = UtilityEx.GetHistoryWindow(this);
            if (window == null) return;

            var vis = Visibility.Visible;
            // Items of any manager other than the window's main one are hidden when the user
            // setting for showing branches is off.
            if (manager != window.Manager && !TLSetting.User.HistoryShowBranch) {
                vis = Visibility.Hidden;
            }

            var items = manager.Items;

            // Rows still missing for this manager. For example, row 3 with 5 items and 6 existing
            // rows gives 2; zero or a negative value adds nothing, because Add_NewRows then loops
            // zero times.
            int remain_cnt = row + items.Count - this.MainGrid.RowDefinitions.Count;

            this.Add_NewColumn();

            // Index of the second of the two new columns, where the rectangles go: 1 on the first
            // call, 3 for the first branch.
            int new_column = this.MainGrid.ColumnDefinitions.Count - 1;
            if (new_column < 1) return;

            Add_NewRows(remain_cnt);

            // Item i goes to row + i, so a manager's items fill consecutive rows. Because the
            // recursion happens inside this loop, branches of later items get their columns first.
            for (int i = items.Count - 1; i >= 0; i--) {

                var rect = new HistoryRectangle(window, items[i]);
                rect.Visibility = vis;
                rect.Set_Grid(new_column, row + i);
                this.MainGrid.Children.Add(rect);
                window.AddDictionary(items[i], rect);

                // Restored revisions are kept so CreateHistoryLine can draw their restore lines.
                if (items[i].Source != null) {
                    restoreLineList.Add(items[i]);
                }

                if (items[i].Branches.Count > 0) {
                    for (int j = 0; j < items[i].Branches.Count; j++) {
                        var branchManager = items[i].Branches[j];
                        if (branchManager.Items.Count > 0) {
                            // Key is the branch's first revision and Value its parent;
                            // CreateHistoryLine reads them in that order.
                            branchLines.Add(new KeyValuePair<Revision, Revision>(branchManager.Items[0], items[i]));

                            // The branch starts on its parent's row and takes the next column
                            // pair, to the right of everything created so far.
                            Create_Rectitems(branchManager, row + i);
                        }
                    }
                }
            }
        }

        public void Insert_NewBranchRectitems(HistoryRectangle source, HistoryManager manager)
        {
            var window = UtilityEx.GetHistoryWindow(this);
            if (window == null) return;

            int newLineCount = 0;
            // Counts the branches on every revision after source in the chain. For example, source
            // at column 1 with 1 branch and later revisions with 2 and 0 branches gives 1 + (1 +
            // 2) * 2 = 7.
            Revision next = source.Rev.Next;
            do {
                if (next != null) {
                    newLineCount += next.Branches.Count;
                    next = next.Next;
                }
            } while (next != null);

            int column = 0;
            int row = 0;
            if (!source.Get_Grid(ref column, ref row))
                return;

            column = column + (source.Rev.Branches.Count + newLineCount) * PanelCnt;

            // A column pair is added at the end; OffsetStackItems then moves every item at or
            // beyond the target column two columns right, which frees the target.
            this.Add_NewColumn();
            var rect = new HistoryRectangle(window, manager.LastRevision);

            // Recording the pair lets a later CreateHistoryLine draw this branch line again.
            branchLines.Add(new KeyValuePair<Revision, Revision>(manager.LastRevision, source.Rev));

            OffsetStackItems(column);

            rect.Set_Grid(column, row);

            window.AddDictionary(manager.LastRevision, rect);

            this.MainGrid.Children.Add(rect);
            
            this.MainGrid.UpdateLayout();
            Add_BranchLine(source, rect);
            
            this.canvas.UpdateLayout();
        }

        public void Add_RestoreRectitem(HistoryRectangle source, Revision rev)
        {
            var window = UtilityEx.GetHistoryWindow(this);
            if (window == null) return;

            // The restored revision goes to the bottom of its owner's column, placed from the grid
            // position of the owner's first item.
            if (rev.Owner.Items.Count == 0) return;


            var topRev = rev.Owner.Items[0];
            if (!window.RectItems.ContainsKey(topRev))
                return;


            var top_rect_item = window.RectItems[topRev];

            int column = 0;
            int row = 0;
            if (!top_rect_item.Get_Grid(ref column, ref row))
                return;

            int remain_cnt = row + rev.Owner.Items.Count - this.MainGrid.RowDefinitions.Count;
            if (remain_cnt > 0) {
                Add_NewRows(remain_cnt);
            }

            // For example, a first item at row 2 with 4 items in the owner gives row 5.
            int rectRow = row + rev.Owner.Items.Count - 1;

            var rect = new HistoryRectangle(window, rev);

            rect.Set_Grid(column, rectRow);

            window.AddDictionary(rev, rect);

            this.MainGrid.Children.Add(rect);

            restoreLineList.Add(rev);

            // The grid is laid out first so the new rectangle has a position before its next and
            // restore lines are drawn.
            this.MainGrid.UpdateLayout();

            Add_NextLine(source, rect);
            Add_RestoreLine(source, rect);

            canvas.UpdateLayout();
        }

        public void Add_NewColumn()
        {
            ColumnDefinition col1 = new ColumnDefinition();
            col1.Width = new GridLength(80, GridUnitType.Pixel);
            ColumnDefinition col2 = new ColumnDefinition();
            col2.Width = new GridLength(120, GridUnitType.Pixel);

            this.MainGrid.ColumnDefinitions.Add(col1);
            this.MainGrid.ColumnDefinitions.Add(col2);
        }

        public void Add_NewRow()
        {
            var gridRow = new RowDefinition();
            // With GridUnitType.Auto the 20 is ignored and the row sizes to its content.
            gridRow.Height = new GridLength(20, GridUnitType.Auto);
            this.MainGrid.RowDefinitions.Add(gridRow);
        }

        public void Add_NewRows(int count)
        {
            for (int i = 0; i < count; i++) {
                Add_NewRow();
            }
        }

        public void AddHistoryRectangleMainGrid(HistoryRectangle rect, int column, int row)
        {
            Grid.SetColumn(rect, column);
            Grid.SetRow(rect, row);
            this.MainGrid.Children.Add(rect);
        }

        public void OffsetStackItems(int stackpanelindex)
        {
            var dic = UtilityEx.GetHistoryWindow(this).RectItems;

            foreach (var rect in dic.Values) {

                // First pass: items in or to the right of stackpanelindex move two columns right.
                int col = (int)rect.GetValue(Grid.ColumnProperty);
                if (col >= stackpanelindex) {
                    Grid.SetColumn(rect, col + PanelCnt);
                }
            }

            this.MainGrid.UpdateLayout();

            foreach (var rect in dic.Values) {

                if (rect == null) continue;

                int col = Grid.GetColumn(rect);
                // The redraw pass starts one column earlier than the shift, so items just left of
                // the insertion point also get their restore, branch and next paths recalculated;
                // the returned paths are not used here.
                if (col >= stackpanelindex - 1) {

                    Path path;
                    rect.GetRestorePath(this.MainGrid, out path);
                    rect.GetBranchPath(this.MainGrid, out path);
                    rect.GetNextLine(this.MainGrid, out path);
                }
            }
        }

        private void Add_BranchLine(HistoryRectangle start, HistoryRectangle end)
        {
            Path line;
            if (end.GetBranchPath(this.MainGrid, out line, start)) {
                if (line != null) {
                    // Inserting at index 0 puts the path beneath the canvas's other children.
                    canvas.Children.Insert(0, line);
                }
            }
        }

        private void Add_RestoreLine(HistoryRectangle top_rect, HistoryRectangle under_rect)
        {
            Path line;
            if (under_rect.GetRestorePath(this.MainGrid, out line, top_rect)) {
                if (line != null) {
                    canvas.Children.Insert(0, line);
                }
            }
        }

        private void Add_NextLine(HistoryRectangle start, HistoryRectangle end)
        {
            Path line;
            if (start.GetNextLine(this.MainGrid, out line, end)) {
                if (line != null) {
                    canvas.Children.Insert(0, line);
                }
            }
        }

        private void CreateHistoryLine()
        {
            var dic = UtilityEx.GetHistoryWindow(this).RectItems;
            if (dic == null) return;

            foreach (var rect in dic.Values) {
                if (rect.Rev.Next != null) {
                    // Each revision with a successor gets a next line to its successor's
                    // rectangle.
                    Add_NextLine(rect, dic[rect.Rev.Next]);
                }
            }

            foreach (var pair in branchLines) {
                var branchRect = dic[pair.Key];
                var parentRect = dic[pair.Value];
                Add_BranchLine(parentRect, branchRect);
            }

            foreach (var rev in restoreLineList) {
                var rect = dic[rev];
                // Entries whose source is null now are skipped.
                if (rect.Rev.Source == null) continue;
                var source_rect = dic[rect.Rev.Source];
                Add_RestoreLine(source_rect, rect);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
          
        }




        #region


        public void Refresh()
        {
            // Everything Create_Rectitems built is removed; on the canvas only Path children are
            // removed, so any other canvas content stays.
            this.MainGrid.Children.Clear();
            this.MainGrid.ColumnDefinitions.Clear();
            this.MainGrid.RowDefinitions.Clear();

            this.restoreLineList.Clear();
            this.branchLines.Clear();
            this.SelStartRev = null;

            // Counting down keeps the remaining indices valid while items are removed.
            for (int i = canvas.Children.Count - 1; i >= 0; i--) {
                if (canvas.Children[i] is Path)
                    canvas.Children.RemoveAt(i);
            }

            var window = UtilityEx.GetHistoryWindow(this);
            window.Reload();
            this.MainGrid.UpdateLayout();

            // Lines are drawn after layout so they use current rectangle positions.
            CreateHistoryLine();

        }
        public void HideBranch(bool hideflg, HistoryManager manager)
        {
            for (int i = MainGrid.Children.Count - 1; i >= 0; i--) {
                var rect = MainGrid.Children[i] as HistoryRectangle;
                if (rect == null)
                    continue;

                // Columns 0 and 1 hold the main history and always stay visible; anything further
                // right is a branch and follows hideflg.
                if (Grid.GetColumn(rect) > 1) {
                    if(hideflg) rect.Visibility = Visibility.Hidden;
                    else rect.Visibility = Visibility.Visible;
                }
                else {
                    rect.Visibility = Visibility.Visible;
                }
                // After each visibility change, every rectangle's branch, next and restore paths
                // are recomputed.
                Path line = null;
                rect.GetBranchPath(this.MainGrid, out line);
                rect.GetNextLine(this.MainGrid, out line);
                rect.GetRestorePath(this.MainGrid, out line);
            }
        }


        #endregion

        private void MainGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void canvas_Loaded(object sender, RoutedEventArgs e)
        {
            // Lines are drawn when the canvas loads, from whatever items and lists exist at that
            // point.
            if (branchLines != null && restoreLineList != null) {
                CreateHistoryLine();
            }
        }

        private void MainGrid_Initialized(object sender, EventArgs e)
        {
        }

        public void MoveHistoryRectanglePosition(HistoryRectangle rect)
        {
            if (this.ClickedRect) return;
            // The view is reset to the origin first, so the point translated to the canvas is
            // measured with no scroll offset.
            this.Scroll.ScrollToTop();
            this.Scroll.ScrollToLeftEnd();
            this.Scroll.UpdateLayout();

            var scrollLeft = this.Scroll.HorizontalOffset;
            var scrollTop = this.Scroll.VerticalOffset;

            var point = rect.TranslatePoint(new Point(0, 0), this.canvas); // Canvas
            var x = point.X; // X
            var y = point.Y; // Y

            // The view scrolls only when the item would run past the control's width or height,
            // and then puts the item's edge at the offset. For example, a width of 600 and an item
            // 200 wide at x 450: 450 > 400, so the offset becomes 450.
            if (x > this.ActualWidth - rect.ActualWidth) {
                this.Scroll.ScrollToHorizontalOffset(x);
            }
            if (y > this.ActualHeight - rect.ActualHeight) {
                this.Scroll.ScrollToVerticalOffset(y);
            }
        } // MoveHistoryRectanglePosition
    }
}
