/*
 * Code-behind for a history window that creates an AllHistoryViewModel from a native owner handle
 * and the given type, and sorts its list view by the clicked column header. The last sorted header
 * and its arrow adorner are kept between clicks, so the next click can remove the old arrow and
 * decide whether to flip the direction.
 */
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Controls;

namespace ObmeLix.UI.History
{
    /// <summary>
    /// AllHistoryWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AllHistoryWindow : Window
    {
        #region メンバ変数

        /// <summary>
        /// Both stay null until the first header click and are always replaced together, so
        /// listViewSortAdorner is non-null whenever listViewSortCol is.
        /// </summary>
        private GridViewColumnHeader listViewSortCol = null;
        private SortAdorner listViewSortAdorner = null;

        #endregion

        #region コンストラクタ

        public AllHistoryWindow(System.IntPtr hwnd, System.Type dbclass)
        {
            InitializeComponent();

            // The owner is a raw window handle rather than a WPF Window, so it is assigned through
            // WindowInteropHelper.
            new WindowInteropHelper(this).Owner = hwnd;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.DataContext = new AllHistoryViewModel(this, dbclass);
        }

        #endregion

        #region イベント

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;
            if (listView == null) return;

            var column = e.OriginalSource as GridViewColumnHeader;
            if (column == null || column.Tag == null) return;

            string field = column.Tag.ToString();

            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                listView.Items.SortDescriptions.Clear();
            }

            System.ComponentModel.ListSortDirection newDir = ListSortDirection.Ascending;
            // Only a second click on the same ascending column gives descending; a third click on
            // it, or a click on another column, returns to ascending.
            if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
                newDir = ListSortDirection.Descending;

            listViewSortCol = column;
            listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
            listView.Items.SortDescriptions.Add(new SortDescription(field, newDir));
        }

        #endregion
    }
}
