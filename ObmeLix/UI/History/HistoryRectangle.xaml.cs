/*
 * One revision box in the history chart. It shows the revision, colors itself with the owning
 * window's colors, and draws lines to its next revision, its branch source and its restore source.
 * Each line method remembers its target rectangle and reuses one Path, rebuilding only the
 * geometry. The Path is returned only while it has no parent, so the caller adds it once; later
 * calls without a target redraw from the remembered rectangle. Clicks change the selection and
 * pass the added and removed revisions to the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using ObmeLix.Core.Manager;

namespace ObmeLix.UI.History
{
    /// <summary>
    /// 履歴ツリーのリビジョンの矩形
    /// </summary>
    public partial class HistoryRectangle : UserControl
    {
        // ################################################################
        #region フィールド
        private HistoryWindow window = null;

        /// <summary>
        /// 次のリビジョン、分岐元、復元元への線と、その相手の矩形
        /// </summary>
        private Path nextLine = null;
        private Path branchPath = null;
        private Path restorePath = null;
        /// <summary>
        /// The rectangles at the other end of each line are kept so the lines can be redrawn after
        /// layout without passing the targets again.
        /// </summary>
        private HistoryRectangle nextRect = null;
        private HistoryRectangle branchRect = null;
        private HistoryRectangle restoreRect = null;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public HistoryRectangle(HistoryWindow window, Revision rev)
        {
            InitializeComponent();

            // window must be set before UpdateStyle runs, because UpdateStyle reads the window's
            // colors.
            this.window = window;
            this.Rev = rev;
            this.DataContext = rev;
            UpdateStyle();
        }

        public Revision Rev { get; private set; }

        /// <summary>
        /// 枠をハイライト色にする（false で元に戻す）
        /// </summary>
        public void Blink(bool flag)
        {
            // A new brush is made on each call from the window's current highlight color.
            border.BorderBrush = flag ? new SolidColorBrush(window.HistoryHighlightColor) : Brushes.Gray;
        }

        /// <summary>
        /// 選択とマウスオーバーの状態を背景色に反映
        /// </summary>
        public void UpdateStyle()
        {
            // Selection outranks mouse-over, so a selected box keeps its selection color under the
            // pointer.
            if (Rev.IsSelected) {
                border.Background = new SolidColorBrush(window.HistorySelectColor);
            }
            else if (IsMouseOver) {
                border.Background = new SolidColorBrush(window.HistoryMouseOverColor);
            }
            else {
                border.Background = Brushes.White;
            }
        }

        public bool Get_Grid(ref int column, ref int row)
        {
            // When the parent is not a Grid, column and row are left unchanged and false is
            // returned.
            if (!(Parent is Grid)) return false;

            column = Grid.GetColumn(this);
            row = Grid.GetRow(this);
            return true;
        }

        public void Set_Grid(int column, int row)
        {
            Grid.SetColumn(this, column);
            Grid.SetRow(this, row);
        }

        /// <summary>
        /// この矩形の下辺から次のリビジョン（target）の上辺への線。target を省くと前回の相手で線を作り直す。
        /// path はまだキャンバスに無い線の時だけ返す。
        /// </summary>
        public bool GetNextLine(Grid grid, out Path path, HistoryRectangle target = null)
        {
            // A target that is given replaces the remembered one.
            if (target != null) nextRect = target;
            path = null;
            // With no target ever given there is no line to draw, and path stays null.
            if (nextRect == null) return false;

            var start = GetBounds(grid);
            var end = nextRect.GetBounds(grid);
            // The line is a straight segment from the bottom center of this box to the top center
            // of the target.
            return SetPath(ref nextLine, nextRect, Brushes.Gray, null, out path,
                new Point(start.Left + start.Width / 2, start.Bottom),
                new Point(end.Left + end.Width / 2, end.Top));
        }

        /// <summary>
        /// 分岐元（target）の右辺から、この矩形の左辺への線
        /// </summary>
        public bool GetBranchPath(Grid grid, out Path path, HistoryRectangle target = null)
        {
            if (target != null) branchRect = target;
            path = null;
            if (branchRect == null) return false;

            var start = branchRect.GetBounds(grid);
            var end = GetBounds(grid);
            // The vertical part runs halfway between the boxes; for example, a right edge at 100
            // and a left edge at 140 give x = 120.
            double x = (start.Right + end.Left) / 2;
            return SetPath(ref branchPath, branchRect, new SolidColorBrush(window.HistoryBranchColor), null, out path,
                new Point(start.Right, start.Top + start.Height / 2),
                new Point(x, start.Top + start.Height / 2),
                new Point(x, end.Top + end.Height / 2),
                new Point(end.Left, end.Top + end.Height / 2));
        }

        /// <summary>
        /// 復元元（target）の左辺から、左側の列を回ってこの矩形の左辺への点線
        /// </summary>
        public bool GetRestorePath(Grid grid, out Path path, HistoryRectangle target = null)
        {
            if (target != null) restoreRect = target;
            path = null;
            if (restoreRect == null) return false;

            var start = restoreRect.GetBounds(grid);
            var end = GetBounds(grid);
            // The dotted line runs 20 units left of whichever box is further left, so it passes
            // outside both; lefts of 50 and 80 give x = 30.
            double x = Math.Min(start.Left, end.Left) - 20;
            // The dash pattern is 4 units drawn and 2 units blank.
            return SetPath(ref restorePath, restoreRect, Brushes.Gray, new DoubleCollection { 4, 2 }, out path,
                new Point(start.Left, start.Top + start.Height / 2),
                new Point(x, start.Top + start.Height / 2),
                new Point(x, end.Top + end.Height / 2),
                new Point(end.Left, end.Top + end.Height / 2));
        }

        /// <summary>
        /// グリッド上の位置と大きさ
        /// </summary>
        private Rect GetBounds(Grid grid)
        {
            // The position is relative to the grid, and the size is zero until the control has
            // been laid out.
            return new Rect(TranslatePoint(new Point(0, 0), grid), new Size(ActualWidth, ActualHeight));
        }

        /// <summary>
        /// 線を作成（既にあれば形を更新）し、どちらかの矩形が非表示なら線も非表示にする
        /// </summary>
        private bool SetPath(ref Path line, HistoryRectangle other, Brush stroke, DoubleCollection dash, out Path path, params Point[] points)
        {
            // Stroke, thickness and dash are set only when the line is first created, and later
            // calls keep them.
            if (line == null) {
                line = new Path();
                line.Stroke = stroke;
                line.StrokeThickness = 1;
                line.StrokeDashArray = dash;
            }

            var figure = new PathFigure();
            figure.StartPoint = points[0];
            for (int i = 1; i < points.Length; i++) {
                figure.Segments.Add(new LineSegment(points[i], true));
            }
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            line.Data = geometry;

            // The line is visible only while both this box and the other box are Visible.
            line.Visibility = Visibility == Visibility.Visible && other.Visibility == Visibility.Visible ? Visibility.Visible : Visibility.Hidden;

            // Once the caller adds the line to a panel its Parent is set, so later calls return
            // null and the line is never added twice.
            path = line.Parent == null ? line : null;
            return true;
        }

        #region イベントハンドラ

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            UpdateStyle();
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            UpdateStyle();
        }

        /// <summary>
        /// クリックでこのリビジョンだけを選択、Ctrl+クリックで選択を切り替え
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var addrevs = new List<Revision>();
            var removerevs = new List<Revision>();

            // Ctrl+click toggles only this revision and reports it as added or removed.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
                Rev.IsSelected = !Rev.IsSelected;
                if (Rev.IsSelected) addrevs.Add(Rev);
                else removerevs.Add(Rev);
            }
            else {
                foreach (var rect in window.SelectedRectItems) {
                    // This box is skipped so it is not reported as both removed and added.
                    if (rect == this) continue;
                    rect.Rev.IsSelected = false;
                    removerevs.Add(rect.Rev);
                }
                Rev.IsSelected = true;
                addrevs.Add(Rev);
            }

            // 矩形のクリックでは履歴ツリーをスクロールしない
            window.chartpanel.ClickedRect = true;
            // ClickedRect is true only while SelectRevision runs and is reset right after it.
            window.SelectRevision(addrevs, removerevs);
            window.chartpanel.ClickedRect = false;
        }

        private void Show_Click(object sender, RoutedEventArgs e)
        {
            window.Show_Command(Rev);
        }

        private void Download_Click(object sender, RoutedEventArgs e)
        {
            window.Download_Command(Rev);
        }

        private void Compare_Click(object sender, RoutedEventArgs e)
        {
            // Compare passes no revision, so the window works from its own state.
            window.Compare_Command();
        }

        private void Branch_Click(object sender, RoutedEventArgs e)
        {
            // Branch passes this rectangle rather than only its revision.
            window.Branch_Command(this);
        }

        #endregion
    }
}
