/*
 * Shows the history of a MutexItem's server path as a specialized HistoryWindow, using a
 * HistoryManager bound to the Core.Database.Mutex table. Every display setting the base window
 * asks for is answered from the Mutex-prefixed values in TLSetting.User. The Show, Compare and
 * Branch actions are hidden in both the chart rectangles and the list layout. The remaining menu
 * commands open modal dialogs: Download, Restore, and Delete. Restore and Delete then update the
 * chart or reload the history. Delete first asks for a password and checks it against the root of
 * every selected revision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interop;

using ObmeLix.Common;
using ObmeLix.Setting;
using ObmeLix.Core;
using ObmeLix.Core.Database;
using ObmeLix.Core.Manager;
using ObmeLix.UI.History.Parts;
using ObmeLix.UI.Common;

namespace ObmeLix.UI.History
{
	/// <summary>
	/// History window for MutexItem folders; the menu commands it keeps are Download, Restore and
	/// Delete.
	/// </summary>
	public class MutexHistoryWindow : HistoryWindow
	{
		#region メンバ変数

		/// <summary>
		/// 排他用フォルダー情報
		/// </summary>
		private MutexItem item = null;

		#endregion

		#region コンストラクタ

		/// <summary>
		/// Used when the owner is a native window handle rather than a WPF Window; only this
		/// constructor loads TLSetting, and a failed load shows an error but the window is still
		/// built.
		/// </summary>
		public MutexHistoryWindow(IntPtr hwnd, string path) : base()
		{
			// A zero handle leaves the window unowned; otherwise WindowInteropHelper attaches the
			// native owner.
			if (hwnd != IntPtr.Zero) {
				var helper = new WindowInteropHelper(this);
				helper.Owner = hwnd;
			}
			WindowStartupLocation = WindowStartupLocation.CenterScreen;

			// The manager is assigned before base.Initialize runs with the item's ServerPath.
			this._manager = new HistoryManager(typeof(Core.Database.Mutex));

			if (!TLSetting.Load()) {
				Error.Show(this);
			}

			item = new MutexItem(path);
			base.Initialize(item.ServerPath);
		}

		/// <summary>
		/// Wraps the path in a new MutexItem and delegates to the Window-owned constructor.
		/// </summary>
		public MutexHistoryWindow(Window parent, string path) : this(parent, new MutexItem(path))
		{
		}

		public MutexHistoryWindow(Window parent, MutexItem item) : base()
		{
			this.Owner = parent;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;

			this._manager = new HistoryManager(typeof(Core.Database.Mutex));

			this.item = item;

			base.Initialize(item.ServerPath);

			// Only the Window-owned constructors hide the window from the taskbar.
			ShowInTaskbar = false;
		}
		#endregion
		#region オーバーライド

		/// <summary>
		/// RectItemsにKeyが存在しなかったら追加します
		/// </summary>
		/// <param name="rect"></param>
		public override void AddDictionary(Revision rev, HistoryRectangle rect)
		{
			// Null input is ignored, so nothing is registered for it.
			if (rev == null || rect == null) return;

			// コピーは表示しない
			rect.Show.Visibility = System.Windows.Visibility.Collapsed;
			rect.Compare.Visibility = System.Windows.Visibility.Collapsed;
			rect.Branch.Visibility = System.Windows.Visibility.Collapsed;

			// A revision already in RectItems keeps its existing rectangle; the new one still has
			// its buttons collapsed but is not stored.
			if (!RectItems.ContainsKey(rev)) {
				RectItems.Add(rev, rect);
			}
		}

		/// <summary>
		/// 履歴の背景の色を取得
		/// </summary>
		public override Color HistorySelectColor {
			// This and the following overrides read TLSetting.User on every access, so a changed
			// setting takes effect at the next read.
			get {
				return TLSetting.User.MutexHistorySelectColor;
			}
		}

		/// <summary>
		/// マウスオーバー時の色を取得
		/// </summary>
		public override Color HistoryMouseOverColor {
			get {
				return TLSetting.User.MutexHistoryMouseOverColor;
			}
		}

		/// <summary>
		/// 履歴の同期を取るかを取得
		/// </summary>
		public override bool HistorySyncSelect {
			get {
				return TLSetting.User.MutexHistorySyncSelect;
			}
		}

		/// <summary>
		/// 比較文字列の最大個数の取得
		/// </summary>
		public override int HistoryTotalCompareCount {
			get {
				return TLSetting.User.MutexHistoryTotalCompareCount;
			}
		}

		/// <summary>
		/// 比較文字列の文字数を取得
		/// </summary>
		public override int HistoryCompareTextCount {
			get {
				return TLSetting.User.MutexHistoryCompareTextCount;
			}
		}

		/// <summary>
		/// 比較文字列の表示を行うかの取得
		/// </summary>
		public override bool HistoryShowCompare {
			get {
				return TLSetting.User.MutexHistoryShowCompare;
			}
		}

		/// <summary>
		/// 比較文字列の削除テキスト色の取得
		/// </summary>
		public override Color HistoryCompareDeleteColor {
			get {
				return TLSetting.User.MutexHistoryCompareDeleteColor;
			}
		}

		/// <summary>
		/// 比較文字列の追加テキスト色の取得
		/// </summary>
		public override Color HistoryCompareAddColor {
			get {
				return TLSetting.User.MutexHistoryCompareAddColor;
			}
		}

		/// <summary>
		/// 比較画面で使用するアプリケーションの取得
		/// </summary>
		public override int HistoryCompareApp {
			get {
				return TLSetting.User.MutexHistoryCompareApp;
			}
		}

		/// <summary>
		/// 独自アプリの場合、アプリのパスを返します
		/// </summary>
		public override string HistoryCompareAppPath {
			get {
				return TLSetting.User.MutexHistoryCompareAppPath;
			}
		}

		/// <summary>
		/// 履歴画面 検索のハイライト文字色を取得します
		/// </summary>
		public override Color HistorySearchHighlightColor {
			get {
				return TLSetting.User.MutexHistorySearchHighlightColor;
			}
		}

		/// <summary>
		/// 履歴画面 検索のハイライト背景色を取得します
		/// </summary>
		public override Color HistorySearchHighlightBGColor {
			get {
				return TLSetting.User.MutexHistorySearchHighlightBGColor;
			}
		}

		/// <summary>
		/// 履歴画面 検索時の前後の文字数を取得します
		/// </summary>
		public override int HistorySearchCharCount {
			get {
				return TLSetting.User.MutexHistorySearchCharCount;
			}
		}

		/// <summary>
		/// Hides the Show and Compare menu entries of the list layout, matching the collapsed chart
		/// buttons.
		/// </summary>
		protected override ListViewDocumentLayout CreateListViewDocumentLayout(string path)
		{
			ListViewDocumentLayout listview = new ListViewDocumentLayout(this, path);

			// 表示を隠す
			listview.Show.Visibility = System.Windows.Visibility.Collapsed;
			listview.Compare.Visibility = System.Windows.Visibility.Collapsed;

			return listview;
		}

		/// <summary>
		/// 「表示」メニューのイベント
		/// </summary>
		/// <param name="rev"></param>
		public override void Show_Command(Revision rev)
		{
			// 使われないメニュー
		}

		/// <summary>
		/// 「ダウンロード」メニューのイベント
		/// </summary>
		public override void Download_Command(Revision rev)
		{
			// Failures while building or showing the download dialog are reported to the user but
			// not logged.
			try {
				DownloadWindow window = new DownloadWindow(this, rev);
				window.ShowDialog();
			}
			catch (Exception ex) {
				Message.ShowError(this, ex.Message);
			}
		}

		/// <summary>
		/// 「ブランチ」メニューのイベント
		/// </summary>
		public override void Branch_Command(HistoryRectangle rect)
		{
			// 使われないメニュー
		}

		/// <summary>
		/// 「元に戻す」メニューのイベント
		/// </summary>
		/// <param name="rev"></param>
		public override void Restore_Command(Revision rev)
		{
			try {
				// 元に戻すダイアログを表示
				Mutex.RestoreWindow window = new Mutex.RestoreWindow(this, rev);
				// Only an explicit true result, that is OK, continues; cancel or close does
				// nothing.
				bool? result = window.ShowDialog();
				if (result == true) {
					// 通常の復元
					HistoryRectangle Rect = RectItems[rev];
					// After a restore, the owner's LastRevision is taken as the revision the
					// restore produced; it is drawn from the restored rectangle and added to the
					// history.
					Revision newRev = rev.Owner.LastRevision;
					if (newRev != null) {
						chartpanel.Add_RestoreRectitem(Rect, newRev);
						Add_NewRevision(newRev);
					}
				}
			}
			catch (Exception ex) {
				Log.WriteLine(ex);
				Message.ShowError(this, ex.Message);
			}
		}

		/// <summary>
		/// 「削除」メニューのイベント
		/// </summary>
		public override void Delete_Command()
		{
			try {
				// The password is asked for before anything else; cancelling ends the command with
				// no change.
				var inputPassWindow = new InputPasswordWindow(this);
				if (!inputPassWindow.ShowDialog().GetValueOrDefault())
				{
					return;
				}

				MutexDirManager manager = new MutexDirManager();
				// The selected rectangles' revisions are the deletion targets.
				Revision[] revs = SelectedRectItems.Select(rect => rect.Rev).ToArray();
				if (revs == null || revs.Length == 0) return;
				// Every revision's root must accept the password; the first missing root or
				// mismatch aborts the whole delete with an error, so no partial delete is
				// attempted.
				foreach (Revision rev in revs) {
					MutexItem root = manager.GetRoot(rev.Path);
					if (root == null || !root.IsAuthenticatePassword(inputPassWindow.Password))
					{
						Message.ShowError(this, "パスワードが一致しない為、ロック解除できませんでした。");
						return;
					}
				}
				// Deletion happens only if this dialog returns true, after which the whole history
				// is reloaded.
				DeleteWindow window = new DeleteWindow(this, revs);
				if (window.ShowDialog().GetValueOrDefault()) {
					// 履歴を再読み込み
					RefreshHistoryWindow();
				}
			}
			catch (Exception ex) {
				Message.ShowError(this, ex.Message);
			}
			finally {
				// Runs on every exit, including the early returns for cancel and password failure.
				ObmeLix.Common.Utility.SetCursor(this, null);
			}
		}
		#endregion
	}
}
