/*
 * Code-behind for the history list, where each row is a CompareData. The constructor copies the
 * window's colour settings into the XAML brushes. Selection changes and menu clicks are forwarded
 * to the HistoryWindow that contains the control, which UtilityEx.GetHistoryWindow locates. The
 * context menu is enabled or disabled from the selection count and each selected revision's type
 * and position. MoveScrollPosition lets the window bring the selected row into view when sync is
 * on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.History.Parts
{
	/// <summary>
	/// ListViewDocumentLayout.xaml の相互作用ロジック
	/// </summary>
	public partial class ListViewDocumentLayout : UserControl
	{
		/// <summary>
		/// 履歴画面 
		/// </summary>
		private HistoryWindow window = null;

		// メンバ変数
		public string FilePath = String.Empty;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="window"></param>
		/// <param name="path"></param>
		public ListViewDocumentLayout(HistoryWindow window, string path)
		{
			// InitializeComponent must run first so the brush resources and named elements exist.
			InitializeComponent();

			this.window = window;
			FilePath = path;

			//	Brushは初期状態の色を参照するので、履歴画面の設定色を反映しておく
			var selectbrush = this.Resources["SelectBrush"] as SolidColorBrush;
			// A frozen brush cannot be changed, so it keeps its XAML colour.
			if (selectbrush != null && !selectbrush.IsFrozen) {
				selectbrush.Color = this.window.HistorySelectColor;
			}
			var mouseoverbrush = this.Resources["MouseOverBrush"] as SolidColorBrush;
			if (mouseoverbrush != null && !mouseoverbrush.IsFrozen) {
				mouseoverbrush.Color = this.window.HistoryMouseOverColor;
			}
			var deletebrush = this.Resources["DeleteTextBrush"] as SolidColorBrush;
			if (deletebrush != null && !deletebrush.IsFrozen) {
				deletebrush.Color = this.window.HistoryCompareDeleteColor;
			}
			var addbrush = this.Resources["AddTextBrush"] as SolidColorBrush;
			if (addbrush != null && !addbrush.IsFrozen) {
				addbrush.Color = this.window.HistoryCompareAddColor;
			}
		}

		/// <summary>
		/// 選択中の項目上で右クリックされた場合に選択が変わらないようにするためのイベントハンドラ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ListBoxItemMouseRightButtonDownHandler(object sender, MouseButtonEventArgs e)
		{
			// Marking the event handled while the pointer is over a selected item keeps a
			// multi-selection intact when the context menu opens.
			if (listbox.SelectedIndex == -1) return;

			foreach (object item in listbox.SelectedItems) {
				ListBoxItem lvi = listbox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;

				if (lvi == null) continue;

				if (lvi.IsMouseOver) e.Handled = true;
			}
		}

		#region メニュークリックイベント

		/// <summary>
		/// 「表示」メニューのクリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Show_Click(object sender, RoutedEventArgs e)
		{
			// Uses SelectedItem, the first selected row, with no single-selection check; the menu
			// state limits Show to one row.
			HistoryWindow window = UtilityEx.GetHistoryWindow(this);
			if (window == null) return;

			CompareData itemdata = listbox.SelectedItem as CompareData;
			if (itemdata == null) return;

			window.Show_Command(itemdata.GetRevision);
		}

		/// <summary>
		/// 「ダウンロード」メニューのクリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Download_Click(object sender, RoutedEventArgs e)
		{
			// 複数選択されていたら終了
			if (listbox.SelectedItems.Count != 1) return;

			CompareData itemdata = listbox.SelectedItems[0] as CompareData;
			if (itemdata == null) return;

			HistoryWindow window = UtilityEx.GetHistoryWindow(this);
			if (window == null) return;

			// Download passes exactly one revision; any other selection count returns early.
			window.Download_Command(itemdata.GetRevision);
		}

		/// <summary>
		/// 「比較」メニューのクリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Compare_Click(object sender, RoutedEventArgs e)
		{
			HistoryWindow window = UtilityEx.GetHistoryWindow(this);
			if (window == null) return;

			// Compare and Delete pass no revision; the window acts on its own selection state.
			window.Compare_Command();
		}

		/// <summary>
		/// 「元に戻す」メニューのクリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Restore_Click(object sender, RoutedEventArgs e)
		{
			// 複数選択されていたら終了
			if (listbox.SelectedItems.Count != 1) return;

			CompareData itemdata = listbox.SelectedItems[0] as CompareData;
			if (itemdata == null) return;

			HistoryWindow window = UtilityEx.GetHistoryWindow(this);
			if (window == null) return;

			window.Restore_Command(itemdata.GetRevision);
		}

		/// <summary>
		/// 「削除」メニューのクリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			HistoryWindow window = UtilityEx.GetHistoryWindow(this);
			if (window == null) return;

			window.Delete_Command();
		}
		#endregion

		/// <summary>
		///  選択されたリストのリビジョン履歴を返す
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only the selection delta is sent: added rows become selected revisions, removed rows
			// unselected ones.
			HistoryWindow window = UtilityEx.GetHistoryWindow(this);
			if (window == null) return;

			// 選択されているか
			List<Revision> isSelectRevs = new List<Revision>();
			// 選択解除されているか
			List<Revision> unSelectRevs = new List<Revision>();

			foreach (object item in e.AddedItems) {
				CompareData itemdata = item as CompareData;
				if (itemdata == null) continue;
				isSelectRevs.Add(itemdata.GetRevision);
			}
			foreach (object item in e.RemovedItems) {
				CompareData itemdata = item as CompareData;
				if (itemdata == null) continue;
				unSelectRevs.Add(itemdata.GetRevision);
			}
			window.SelectRevision(isSelectRevs, unSelectRevs);
		}

		/// <summary>
		/// リストのコンテキストメニューにイベントを追加
		/// 選択あるかやRevisionの情報で各メニューの有効かを決定(デフォルトは全てセット無し時は全て無効)
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void datagrid_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Uses the window given to the constructor rather than looking it up.
			if (window == null) return;

			// With no rows or no selection, the menu is suppressed entirely.
			if (listbox.Items.Count <= 0 || listbox.SelectedItems.Count <= 0) {
				e.Handled = true;
				return;
			}
			else {
				Show.IsEnabled = true;
				Download.IsEnabled = true;
				Compare.IsEnabled = true;
				Restore.IsEnabled = true;
				Delete.IsEnabled = true;

				// Show, Download and Restore need exactly one row; Compare needs exactly two.
				if (listbox.SelectedItems.Count != 1) {
					Show.IsEnabled = false;
					Download.IsEnabled = false;
					Restore.IsEnabled = false;
				}
				if (listbox.SelectedItems.Count != 2) {
					Compare.IsEnabled = false;
				}

				// Any selected row may disable items, so one restricted revision disables the
				// action for the whole selection.
				foreach (CompareData item in listbox.SelectedItems) {
					var rev = item.GetRevision;
					if (rev == null || rev.Owner == null) continue;														// 万が一
					// The latest revision of its owner cannot be restored or deleted.
					if (rev == rev.Owner.LastRevision) {
						Restore.IsEnabled = false;
						Delete.IsEnabled = false;
					}
					// Deleted, renamed, and created-then-deleted revisions leave nothing to
					// download or restore.
					if (rev.Type == WatcherChangeTypes.Deleted ||
						rev.Type == (WatcherChangeTypes.Created | WatcherChangeTypes.Deleted) ||
						rev.Type == WatcherChangeTypes.Renamed) {
						Download.IsEnabled = false;
						Restore.IsEnabled = false;
					}
				}

				// チェックアウト中なら復元と削除不可
				if (window.IsCheckout) {
					Restore.IsEnabled = false;
					Delete.IsEnabled = false;
				}

				// コピー使用しない
				Show.IsEnabled = false;
				Compare.IsEnabled = false;
			}
		}

		/// <summary>
		/// リストで選択しているものにスクロールを移動
		/// </summary>
		public void MoveScrollPosition()
		{
			// With no selection, or with history sync off, the scroll position is left as it is.
			object item = listbox.SelectedItem;
			if (item != null) {
				HistoryWindow window = UtilityEx.GetHistoryWindow(this);
				// 履歴同期有効ならスクロール移動
				if (window != null && window.HistorySyncSelect) {
					listbox.ScrollIntoView(item);
				}
			}
		}
	}
}
