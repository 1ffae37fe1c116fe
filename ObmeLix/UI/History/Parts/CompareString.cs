/*
 * Holds one run of added or deleted text that CompareData grouped, together with its DiffStatus.
 * For display, SplitCompareText breaks the run at spaces and stops adding pieces once the history
 * window's HistoryCompareTextCount is reached, cutting the last piece and appending "...". Spaces
 * are not counted toward that limit.
 */
using System;
using System.Collections.Generic;
using ObmeLix.Common;

namespace ObmeLix.UI.History.Parts
{
	/// <summary>
	/// 比較の文字と現在の差分かどうかの情報を保持するクラス
	/// </summary>
	public class CompareString
	{
		/// <summary>
		/// 現在の差分情報(追加、削除、同じ)を保持
		/// </summary>
		public DiffStatus Status;

		/// <summary>
		/// 比較の文字を保持
		/// </summary>
		private string comStr;

		/// <summary>
		/// 履歴画面 
		/// コンストラクタで渡された値を比較文字数で表示可能な文字列に変更したりするために使用
		/// </summary>
		private HistoryWindow _window = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="window">履歴画面</param>
		/// <param name="flg">比較結果</param>
		/// <param name="str">比較文字</param>
		public CompareString(HistoryWindow window, DiffStatus flg, string str)
		{
			this._window = window;
			this.Status = flg;
			this.comStr = str;
		}

		public string CompareText {
			get {
				return this.comStr;
			}
		}

		/// <summary>
		/// スペースで分割した文字列を比較文字数で表示可能な文字列にして格納
		/// </summary>
		public List<string> SplitCompareText {
			get {
				// Without a window there is no length limit to apply, so null is returned.
				if (this._window == null) return null;

				List<string> lists = new List<string>();

				// Consecutive spaces yield empty pieces, which are added at no cost.
				string[] splitedList = comStr.Split(' ');
				
				// HistoryCompareTextCountより少なければそのまま、多ければ...を付けて表示に
				int sum = 0;
				// Example with limit 10 and "abc defgh ijk": "abc" gives sum 3, "defgh" gives sum
				// 8, "ijk" would reach 11, so "ij..." is added and the loop ends.
				for (int i = 0; i < splitedList.Length; i++) {
					if (sum + splitedList[i].Length == this._window.HistoryCompareTextCount) {
						lists.Add(splitedList[i]);
						break;
					}
					else if (sum + splitedList[i].Length < this._window.HistoryCompareTextCount) {
						lists.Add(splitedList[i]);
						sum += splitedList[i].Length;
						continue;
					}
					else {
						// sum is always below the limit here, so cutcount is at least 1 and
						// shorter than the piece.
						int cutcount = this._window.HistoryCompareTextCount - sum;
						string dotStr = splitedList[i].Substring(0, cutcount) + "...";
						lists.Add(dotStr);
						break;
					}
				}
				return lists;
			}
		}
	}
}
