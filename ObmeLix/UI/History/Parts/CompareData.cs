using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.ComponentModel;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;
using ObmeLix.Common;
using System.Windows;

namespace ObmeLix.UI.History.Parts
{
	/// <summary>
	/// 履歴画面のリスト表示用の情報保持クラス
	/// </summary>
	public class CompareData : INotifyPropertyChanged
	{
		/// <summary>
		/// 変更があった際のイベント
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged = null;

		#region メンバ変数

		/// <summary>
		/// 履歴画面 
		/// リストの表示をRevisionクラスに比較文字列追加したもの
		/// では出来ないのでメンバで保持
		/// </summary>
		private HistoryWindow _window = null;

		/// <summary>
		/// 履歴情報クラス
		/// ファイルやフォルダー等の履歴の情報を保持する
		/// </summary>
		private Revision current = null;

		/// <summary>
		/// 履歴の種類(File or Mutex)
		/// </summary>
		private Type dbclass = null;

		/// <summary>
		/// 比較クラスで比較した内容を保持
		/// 2重にループさせるのが嫌だから保持
		/// </summary>
		private List<CompareString> resultlist = new List<CompareString>();

		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="window">比較文字数で表示可能な文字列を作るために追加</param>
		/// <param name="rev">履歴情報</param>
		/// <param name="dbtype">テーブルの種類(File or Mutex) 比較クラスで使用</param>
		public CompareData(HistoryWindow window, Revision rev, Type dbtype)
		{
			this._window = window;
			this.current = rev;
			this.dbclass = dbtype;
			// The diff is computed once, when the row is built.
			GetCompareData();
		}

		/// <summary>
		/// リスト選択プロパティ
		/// </summary>
		public Revision GetRevision {
			get {
				return current;
			}
		}

		/// <summary>
		/// リスト選択に表示に使用
		/// </summary>
		public bool IsSelected {
			get {
				return current.IsSelected;
			}
			set {
				// Selection state lives on the Revision itself. No PropertyChanged is raised.
				if (current.IsSelected == value) return;
				current.IsSelected = value;
			}
		}

		/// <summary>
		/// プロパティ値が変更された際にプロパティ名と共に呼ばれる
		/// </summary>
		/// <param name="name">プロパティ名</param>
		protected virtual void OnPropertyChanged(string name)
		{
			if (PropertyChanged == null) return;

			PropertyChanged(this, new PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// 比較文字列の取得
		/// </summary>
		/// <returns></returns>
		private bool GetCompareData()
		{
			// With no previous revision there is nothing to compare. The result list keeps its
			// initial empty list and false is returned.
			if (current == null || current.Before == null) return false;

			List<CompareString> outResultlist = new List<CompareString>();
			// 比較クラスを使用して文字列を取得
			try {
				// Only Changed revisions are compared. Any other type returns true with an empty
				// list.
				if (current.Type == WatcherChangeTypes.Changed) {
					/** 履歴データ **/
					CompareManager compare = new CompareManager(current.Before, current);
					// Analyze runs only when LoadDB returns false.
					if (compare.LoadDB(dbclass) || compare.Analyze()) {
						/** 比較してClassリストに追加 **/
						StringBuilder sb = new StringBuilder();
						// j always equals i + 1, the index of the next segment.
						int j = 1;
						for (int i = 0; i < compare.Texts.Length; i++, j++) {
							TLDiffText t = compare.Texts[i];

							if (t.Status == DiffStatus.eEqual) {
								// 追加と削除を抽出したいからNodiffは無視
								continue;
							}

							// 差分テキスト、、、にはこれだけの情報があります。
							// t.Text		// テキスト
							// t.Status		// DiffStatus.eAdd		追加
							// t.Status		// DiffStatus.eDelete	削除
							// t.Status		// DiffStatus.eEqual	比較対象に差分なし

							// 改行をスペースに置き換えStringBulderにappend
							string tempStr = t.Text;
							// Line breaks become spaces so SplitCompareText can split on them.
							// "\r\n" becomes two spaces.
							tempStr = tempStr.Replace("\n", " ").Replace("\r", " ");
							sb.Append(tempStr);

							// 最後か次のStatusが違うならリストに追加
							if (i == compare.Texts.Length - 1) {
								string groupText = sb.ToString();
								groupText = groupText.TrimStart(' ').TrimEnd(' ');
								if (!String.IsNullOrWhiteSpace(groupText)) {
									// 空じゃなかったら
									CompareString comstr = new CompareString(_window, t.Status, groupText);
									outResultlist.Add(comstr);
								}
								break;
							}

							var next = compare.Texts[j];
							// Consecutive segments with the same status are merged with no
							// separator. Example: Add "foo" then Add "bar" gives one entry
							// "foobar". A Nodiff segment in between ends the group.
							if (next.Status == t.Status) {
								continue;
							}

							// The flush trims the outer spaces, drops text that is only
							// whitespace, and clears the buffer.
							if (sb.Length > 0) {
								string groupText = sb.ToString();
								groupText = groupText.TrimStart(' ').TrimEnd(' ');
								if (!String.IsNullOrWhiteSpace(groupText)) {
									// 空じゃなかったら
									CompareString comstr = new CompareString(_window, t.Status, groupText);
									outResultlist.Add(comstr);
								}
								sb.Length = 0;
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex) {
				Log.WriteLine(ex.ToString());
				// The message is kept in Error.Message for callers; it is not shown here.
				Error.Message = ex.Message;
				return false;
			}
			finally {
				// Runs even after an exception, so entries collected before the failure are kept.
				this.resultlist = outResultlist;
			}
		}

		/// <summary>
		/// 日付を取得
		/// </summary>
		public DateTime Date {
			get { return current.Date; }
		}

		/// <summary>
		/// 作成したユーザー名を取得
		/// </summary>
		public string UserName {
			get { return current.UserName; }
		}

		/// <summary>
		/// 履歴の種類を取得
		/// </summary>
		public WatcherChangeTypes Type {
			get {
				return current.Type;
			}
		}

		/// <summary>
		/// コメントが表示できるかを取得
		/// </summary>
		public Visibility VisibleComment {
			get {
				return String.IsNullOrEmpty(current.Comment) ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		/// <summary>
		/// コメントを取得
		/// </summary>
		public string Comment {
			get {
				return current.Comment;
			}
		}

		/// <summary>
		/// 比較文字列を表示できるかを取得
		/// </summary>
		public Visibility VisibleCompareTextList {
			get {
				// Files that IsHideCompareStrFile matches never show snippets.
				if (TLSetting.IsHideCompareStrFile(current.Name)) {
					return Visibility.Collapsed;
				}
				else {
					return Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// 比較文字列のリストを取得
		/// 比較した個数、または比較できる最大値を比較した個数以下なら現在比較した個数から
		/// 比較できる最大値を比較した個数以上なら比較した個数から比較できる最大値分のリストを返す
		/// </summary>
		public List<CompareString> CompareTextList {
			get {
				if (this._window == null) return null;

				// 比較クラスの失敗を考慮
				if (resultlist == null) {
					if (!GetCompareData()) return null;
				}
				// Returns at most HistoryTotalCompareCount entries from the front. Example: 7
				// results with a limit of 5 gives the first 5.
				int count = resultlist.Count <= _window.HistoryTotalCompareCount ? resultlist.Count : _window.HistoryTotalCompareCount;
				return resultlist.GetRange(0, count);
			}
		}
	}
}
