/*
 * Lists the revisions found by a text search and passes the user's actions on them to the owning
 * history window. The list is bound to an ObservableCollection of Revision created in the
 * constructor. On Loaded the panel finds and stores the history window and tints the list's
 * selection and hover brushes with its colors. A search empties the old results, asks the window's
 * manager for matches and refills the list, and selection changes flag revisions and report them
 * to the window. Context-menu commands act on the current selection, and their enabled states are
 * worked out again each time the menu opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using ObmeLix.Core.Manager;
using ObmeLix.Common;
using ObmeLix.Core;
using ObmeLix.UI.Common;
using System.Windows.Media;

namespace ObmeLix.UI.History.Panel
{
    /// <summary>
    /// SearchHistoryPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchHistoryPanel : UserControl
    {
        /// <summary>
        /// Owning history window, found in UserControl_Loaded; until then, or if none is found,
        /// every handler that uses it returns without acting.
        /// </summary>
        HistoryWindow window = null;

        public SearchHistoryPanel()
        {
            InitializeComponent();

            // ClearSearchResult and the search handler cast ItemsSource back to this collection
            // type and do nothing if it holds another type.
            this.listBox.ItemsSource = new ObservableCollection<Revision>();
            // Show and Compare stay hidden here, and the context-menu handler also disables both
            // on every opening.
            this.Show.Visibility = Visibility.Hidden;
            this.Compare.Visibility = Visibility.Hidden;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.window = this.GetHistoryWindow();
            if (this.window == null) return;

            // A frozen brush cannot be changed, since setting Color on it throws, so a frozen one
            // keeps its XAML color.
            var selectBrush = this.listBox.Resources["SelectBrush"] as SolidColorBrush;
            if (selectBrush != null && !selectBrush.IsFrozen)
            {
                selectBrush.Color = this.window.HistorySelectColor;
            }

            var mouseOverBrush = this.listBox.Resources["MouseOverBrush"] as SolidColorBrush;
            if (mouseOverBrush != null && !mouseOverBrush.IsFrozen)
            {
                mouseOverBrush.Color = this.window.HistoryMouseOverColor;
            }
        }

        #region Public

        /// <summary>
        /// 検索結果を削除
        /// </summary>
        public void ClearSearchResult()
        {
            // Only empties the list; unlike a search, it does not call InitSearchResult on the
            // revisions it drops.
            var observableCollection = this.listBox.ItemsSource as ObservableCollection<Revision>;
            if (observableCollection == null) return;

            observableCollection.Clear();
        }

        #endregion

        #region イベント

        /// <summary>
        /// 検索
        /// </summary>
        private void SearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            var textBox = sender as SearchTextBox;
            if (textBox == null) return;

            var observableCollection = this.listBox.ItemsSource as ObservableCollection<Revision>;
            if (observableCollection == null) return;

            if (this.window == null) return;
            var historyManager = this.window.Manager;
            if (historyManager == null) return;

            try
            {
                // The wait cursor is reset in finally, so it comes back even when the manager
                // returns null or Search throws.
                this.SetCursor(Cursors.Wait);

                // Old results get InitSearchResult before Clear, because afterwards this
                // collection no longer holds them.
                foreach (var rev in observableCollection) rev.InitSearchResult();
                observableCollection.Clear();

                var results = historyManager.Search(textBox.Text);
                // A null result leaves the list empty instead of showing the previous results.
                if (results == null) return;

                foreach (var rev in results)
                    observableCollection.Add(rev);
            }
            finally
            {
                this.SetCursor();
            }
        }

        /// <summary>
        /// ListBoxItem 右クリック選択
        /// </summary>
        private void ListBoxPreviewRightMouseDownToSelectHandler(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button preview as handled stops the press from changing the
            // selection, so the context menu acts on the items already selected.
            e.Handled = true;
        }

        /// <summary>
        /// ListBoxItem クリック選択
        /// </summary>
        private void ListBoxPreviewMouseDownToSelectHandler(object sender, MouseButtonEventArgs e)
        {
            var listBoxItem = sender as ListBoxItem;
            if (listBoxItem == null) return;

            if (this.window == null) { }
        }

        /// <summary>
        /// ListBoxでの項目選択時
        /// </summary>
        private void listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Revisions are flagged through IsSelected and both kinds of change are reported
            // together in one SelectRevision call; if any added or removed item is not a Revision,
            // the handler returns and SelectRevision is not called.
            if (this.window == null) return;
            var addedRevs = new List<Revision>();
            var removedRevs = new List<Revision>();
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                for (int i = 0; i < e.AddedItems.Count; i++)
                {
                    var rev = e.AddedItems[i] as Revision;
                    if (rev == null) return;
                    rev.IsSelected = true;
                    addedRevs.Add(rev);
                }
            }
            if (e.RemovedItems.Count > 0)
            {
                for (int i = 0; i < e.RemovedItems.Count; i++)
                {
                    var rev = e.RemovedItems[i] as Revision;
                    if (rev == null) return;
                    rev.IsSelected = false;
                    removedRevs.Add(rev);
                }
            }
            this.window.SelectRevision(addedRevs, removedRevs);
        }


        /// <summary>
        /// 表示クリック
        /// </summary>
        private void Show_Click(object sender, RoutedEventArgs e)
        {
            // Show, Download and Restore act only when exactly one revision is selected, while
            // Compare and Delete pass no revision from the panel.
            if (this.listBox.SelectedItems.Count != 1) return;
            var rev = this.listBox.SelectedItems[0] as Revision;
            if (rev == null) return;

            if (this.window == null) return;
            this.window.Show_Command(rev);
        }

        /// <summary>
        /// 比較クリック
        /// </summary>
        private void Compare_Click(object sender, RoutedEventArgs e)
        {
            if (this.window == null) return;
            this.window.Compare_Command();
        }

        /// <summary>
        /// ダウンロードクリック
        /// </summary>
        private void Download_Click(object sender, RoutedEventArgs e)
        {
            if (this.listBox.SelectedItems.Count != 1) return;
            var rev = this.listBox.SelectedItems[0] as Revision;
            if (rev == null) return;

            if (this.window == null) return;
            this.window.Download_Command(rev);
        }

        /// <summary>
        /// 復元クリック
        /// </summary>
        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            if (this.listBox.SelectedItems.Count != 1) return;
            var rev = this.listBox.SelectedItems[0] as Revision;
            if (rev == null) return;

            if (this.window == null) return;
            this.window.Restore_Command(rev);
        }

        /// <summary>
        /// 削除クリック
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.window == null) return;
            this.window.Delete_Command();
        }

        /// <summary>
        /// 右クリック時
        /// </summary>
        private void listBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // All five items are enabled first and then turned off rule by rule, so any one
            // matching rule is enough to disable an item.
            if (this.window == null) return;
            this.Show.IsEnabled = true;
            this.Download.IsEnabled = true;
            this.Compare.IsEnabled = true;
            this.Restore.IsEnabled = true;
            this.Delete.IsEnabled = true;

            if (this.listBox.Items.Count <= 0
                || this.listBox.SelectedItems.Count <= 0)
            {
                // Handling the event stops the menu from opening when the list is empty or nothing
                // is selected.
                e.Handled = true;
            }
            else
            {
                // 選択数が1以外無効
                if (this.listBox.SelectedItems.Count != 1)
                {
                    this.Show.IsEnabled = false;
                    this.Download.IsEnabled = false;
                    this.Restore.IsEnabled = false;
                }
                // 選択数が2以外無効
                if (this.listBox.SelectedItems.Count != 2)
                {
                    this.Compare.IsEnabled = false;
                }
                // Every selected revision is checked. Example: with one older revision and the
                // owner's latest one selected, Delete turns off because of the latest one, while
                // Show, Download and Restore are already off because two items are selected.
                foreach (Revision rev in this.listBox.SelectedItems)
                {
                    // 最新リリースの場合無効
                    if (rev.Owner != null
                        && rev == rev.Owner.LastRevision)
                    {
                        this.Restore.IsEnabled = false;
                        this.Delete.IsEnabled = false;
                    }
                    // 過去に削除された場合無効
                    if (rev.Type == WatcherChangeTypes.Deleted
                        || rev.Type == (WatcherChangeTypes.Created | WatcherChangeTypes.Deleted)
                        || rev.Type == WatcherChangeTypes.Renamed)
                    {
                        this.Download.IsEnabled = false;
                        this.Restore.IsEnabled = false;
                    }
                }
                // チェックアウト中は無効
                if (this.window.IsCheckout)
                {
                    this.Restore.IsEnabled = false;
                    this.Delete.IsEnabled = false;
                }
                // 未作成
                this.Show.IsEnabled = false;
                this.Compare.IsEnabled = false;
            }
        }

        #endregion
    }
}
