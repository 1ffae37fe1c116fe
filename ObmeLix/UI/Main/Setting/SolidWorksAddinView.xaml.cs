/*
 * Code-behind for a settings view with an editable list of StringPair entries and a tab control.
 * On load it replaces a null user-defined property array with an empty one and attaches a
 * drag-and-drop manager to the list view so items can be reordered. A column header click sorts
 * the list by the header's Tag and draws an arrow adorner for the direction. When a drag enters a
 * sorted list, the visible sorted order is first written back into the view model's collection and
 * the sort is removed, so the drag works on the order the user sees. It also checks the SolidWorks
 * enable flag and can switch to the tab that holds that setting.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using WPF.JoshSmith.Controls;
using WPF.JoshSmith.ServiceProviders.UI;

using ObmeLix.Common;
using ObmeLix.Setting;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Point = System.Windows.Point;

namespace ObmeLix.UI.Main.Setting
{
    /// <summary>
    /// SolidWorksの設定画面のビュー
    /// </summary>
    public partial class SolidWorksAddinView : UserControl
    {
        // メンバ ==============================================================
        #region メンバ
        /// <summary>
        /// DnD操作を管理するオブジェクト
        /// </summary>
        WPF.JoshSmith.ServiceProviders.UI.ListViewDragDropManager<ObmeLix.Common.StringPair> dragMgr;
        #endregion

        // ローカル変数 =======================================================
        #region ローカル変数
        /// <summary>
        /// 列が選択されているかどうか
        /// </summary>
        private GridViewColumnHeader listViewSortCol = null;
        /// <summary>
        /// 選択されている方向にあわせた矢印を表示する
        /// </summary>
        private SortAdorner listViewSortAdorner = null;

        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SolidWorksAddinView ()
        {
            InitializeComponent();
        }
        #endregion

        // XAML内メソッド =====================================================
        #region XAML内メソッド

        #region UserControl_Loaded
        /// <summary>
        /// UserControl ロード時
        /// </summary>
        private void UserControl_Loaded ( object sender, RoutedEventArgs e )
        {
            // From here on the setting is never null; at worst it is an empty array.
            if ( TLSetting.System.UserDefineProperties == null ) {
                TLSetting.System.UserDefineProperties = new StringPair[0];
            }
            // Each Loaded event builds a new manager and replaces the one held in the field.
            this.dragMgr = new WPF.JoshSmith.ServiceProviders.UI.ListViewDragDropManager<ObmeLix.Common.StringPair>(this.listview);
        }
        #endregion

        #region UserControl_IsVisibleChanged
        /// <summary>
        /// UserControlの表示表示が変化したときに呼ばれる
        /// </summary>
        private void UserControl_IsVisibleChanged ( object sender, DependencyPropertyChangedEventArgs e )
        {
            // Raising a change for "IsEnable" only when the view becomes visible makes bindings
            // re-read it each time the view is shown.
            if ( e.NewValue is bool isVisible && isVisible ) {
                SolidWorksAddinViewModel vm = this.DataContext as SolidWorksAddinViewModel;
                vm?.RaisePropertyChanged("IsEnable");
            }
        }
        #endregion

        #region GridViewColumnHeaderClickedHandler
        /// <summary>
        /// GridViewColumnHeader がクリックされたときに呼ばれる
        /// </summary>
        private void GridViewColumnHeaderClickedHandler ( object sender, RoutedEventArgs e )
        {
            // The handler is attached on the ListView, so sender is the list and e.OriginalSource
            // is the clicked header.
            ListView listView = sender as ListView;
            if ( listView == null )
                return;
            // ソートの前準備
            ListCollectionView lcv = CollectionViewSource.GetDefaultView(listView.ItemsSource) as ListCollectionView;
            if ( lcv == null )
                return;
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // The header's Tag names the property to sort by. Clicks on headers without a Tag, or
            // on other elements, are ignored.
            if ( headerClicked == null || headerClicked.Tag == null )
                return;
            string sortBy = headerClicked.Tag.ToString();

            // The old arrow and sort are removed first, so at most one sort and one arrow are
            // active at a time.
            if ( listViewSortCol != null ) {
                // 矢印を消去
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                // 古いソートを外す
                lcv.SortDescriptions.Clear();
            }

            // 方向を決める
            System.ComponentModel.ListSortDirection newDir = System.ComponentModel.ListSortDirection.Ascending;
            // Clicking the column that is already ascending gives descending. Any other click,
            // including on a column that is descending, gives ascending. For example, clicking
            // Name three times gives ascending, descending, then ascending again.
            if ( listViewSortCol == headerClicked && listViewSortAdorner.Direction == newDir )
                newDir = System.ComponentModel.ListSortDirection.Descending;

            listViewSortCol = headerClicked;
            // Whenever listViewSortCol is set, listViewSortAdorner is set too, which the direction
            // check above relies on.
            listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);

            // 選択されている方向にあわせた矢印を表示する
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);

            System.ComponentModel.SortDescription newSort = new System.ComponentModel.SortDescription(sortBy, newDir);
            // The ordering itself comes from MutexListItemCompare, built from this sort
            // description and assigned as CustomSort on the next line.
            lcv.SortDescriptions.Add(newSort);
            // パス昇順降順で比較する
            lcv.CustomSort = new MutexListItemCompare(newSort);
        }
        #endregion

        #region ListView_DragEnter
        /// <summary>
        /// リストビューに取り込まれたときに呼ばれる
        /// </summary>
        private void ListView_DragEnter ( object sender, DragEventArgs e )
        {
            // 通常に見た目を戻す ※このとちゅうで外部からの移動処理が発生する。
            e.Effects = DragDropEffects.Move;

            // Effects is already set to Move before these checks, so an early return still allows
            // the move.
            ListView listView = sender as ListView;
            if ( listView == null )
                return;
            SolidWorksAddinViewModel vm = this.DataContext as SolidWorksAddinViewModel;
            if ( vm == null )
                return;

            // ソートされていなければ、何もしない
            ListCollectionView collectionView = CollectionViewSource.GetDefaultView(listView.ItemsSource) as ListCollectionView;
            if ( collectionView == null )
                return;
            // Only a sorted list is changed. An unsorted list already shows the collection's own
            // order.
            if ( listViewSortCol != null ) {
                // 矢印を消去
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                // ソート状態を解除した状態でデータをコピー
                StringPair[] copySource = new StringPair[listView.Items.Count];
                // Items is copied in its displayed, sorted order before the sort is cleared.
                listView.Items.CopyTo(copySource, 0);
                collectionView.SortDescriptions.Clear();

                // 古いソートを外して、直接Itemsを操作する
                collectionView.CustomSort = null;

                // リセット
                listViewSortCol = null;
                // Both fields are reset together, so the next header click starts fresh in
                // ascending order and does not try to remove an arrow that is already gone.
                listViewSortAdorner = null;

                // リストの並び変えはここで発生してしまうので、迂回する。
                for ( int i = 0; i < Math.Min(copySource.Length, vm.Collection.Count); i++ ) {
                    // The sorted order is written into the collection by index. For example, with
                    // a collection [A, B] shown as [B, A], the collection becomes [B, A]. Math.Min
                    // stops at the shorter of the two lengths.
                    vm.Collection[i] = copySource[i];
                }
            }
        }
        #endregion

        #endregion

        #region パネルのEnableをチェック
        /// <summary>
        /// 機能の設定がONであることをチェックする
        /// </summary>
        /// <returns>有効：true, 無効：false</returns>
        public bool CheckEnableSolidWorks () {
            // When the feature is off, the user sees an error and is taken to the enable tab, and
            // callers get false.
            if ( !TLSetting.System.SolidWorksEnable ) {
                Message.ShowError("SOLIDWORKS機能をONにしてください。");
                MoveEnableSolidWorksTabPage();
                return false;
            }

            return true;
        }
        #endregion

        #region 有効設定のタブに移動
        /// <summary>
        /// 有効設定のタブに移動
        /// </summary>
        public void MoveEnableSolidWorksTabPage () {
            foreach ( TabItem tabItem in this.Tab.Items ) {
                // Every tab is checked, so if several have this Tag the last one is selected. If
                // none has it, the selection does not change.
                if ( "EnableSolidWorks" == tabItem.Tag as string ) {
                    this.Tab.SelectedItem = tabItem;
                }
            }
        }
        #endregion
    }
}
