namespace ObmeLix.Common
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows;
	using ObmeLix.Setting;
	using ObmeLix.Wrapper;

	/// <summary>
	/// Line diff followed by character diff refinement between two documents, with an option to
	/// open an external diff tool.
	/// </summary>
	public class TLLibCompare
	{
		protected UserSettingData user;

		protected SystemSettingData system;

		public TLLibCompare(UserSettingData user, SystemSettingData system)
		{
			this.user = user;
			this.system = system;
		}

		public virtual bool IsCompare(string ext)
		{
			return true;
		}

		/// <summary>
		/// 2つのファイルを比較して結果をDiffTextのリストで返す
		/// </summary>
		/// <param name="filepath1"></param>
		/// <param name="filepath2"></param>
		/// <returns></returns>
		public virtual TLDiffText[] Compare(string filepath1, string filepath2)
		{
			try
			{
				// Both text sequences are lazy; the native reads happen inside CompareText when
				// they are enumerated.
				return CompareText(ObmeLix.Wrapper.Property.GetTexts(filepath1), ObmeLix.Wrapper.Property.GetTexts(filepath2));
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
			finally
			{
				// The diff tables are allocated as (lines+1) by (lines+1) objects, so a collection
				// is forced afterwards.
				GC.Collect();
			}
		}

		protected virtual TLDiffText[] CompareText(IEnumerable<StringPair> result1, IEnumerable<StringPair> result2)
		{
			try
			{
				string[] newlines = new string[3]
				{
					Environment.NewLine,
					"\r",
					"\n"
				};
				List<string> textlist = new List<string>();
				result1.ToList().ForEach(delegate (StringPair item)
				{
					// Each property value is split on CRLF, CR or LF; empty lines are kept so line
					// positions stay aligned.
					textlist.AddRange(item.Value.Split(newlines, StringSplitOptions.None));
				});
				List<string> textlist2 = new List<string>();
				result2.ToList().ForEach(delegate (StringPair item)
				{
					textlist2.AddRange(item.Value.Split(newlines, StringSplitOptions.None));
				});
				TLDiffText[] array = CompareLine(textlist.ToArray(), textlist2.ToArray(), Environment.NewLine);
				return (array == null) ? null : CompareChar(array);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
		}

		protected virtual TLDiffText[] CompareText(string text1, string text2)
		{
			try
			{
				char[] separator = new char[1]
				{
					'\n'
				};
				// Split on LF only; a preceding CR stays on each line and takes part in
				// comparisons.
				string[] textlist = text1.Split(separator);
				separator = new char[1]
				{
					'\n'
				};
				string[] textlist2 = text2.Split(separator);
				TLDiffText[] array = CompareLine(textlist, textlist2, ('\n').ToString());
				return (array == null) ? null : CompareChar(array);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
		}

		public virtual bool IsOpen(string ext)
		{
			return true;
		}

		/// <summary>
		/// 2つのファイルをユーザー設定の比較アプリケーションで開く
		/// </summary>
		/// <param name="filepath1"></param>
		/// <param name="filepath2"></param>
		/// <returns></returns>
		public virtual bool Open(string filepath1, string filepath2)
		{
			try
			{
				string text = string.Empty;
				// Any nonzero setting selects the user's configured tool; zero uses WinMerge
				// located by PathIO.
				if (user.HistoryCompareApp != 0)
				{
					text = user.HistoryCompareAppPath;
					if (string.IsNullOrEmpty(text))
					{
						Message.ShowError("外部比較ツールのファイルパスが設定されていません。");
						return false;
					}
				}
				else
				{
					text = PathIO.GetWinMergePath();
					if (string.IsNullOrEmpty(text))
					{
						Message.ShowError("WinMergeがインストールされていません。");
						return false;
					}
				}
				if (!PathIO.ExistsFile(text))
				{
					Message.ShowError($"{text} が存在しません。");
					return false;
				}
				// Both paths are quoted so spaces in them survive as single arguments.
				using (Process process = Process.Start(text, $"\"{filepath1}\" \"{filepath2}\""))
				{
					return process != null;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Message.ShowError(ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Edit-distance table with only insertions and deletions: rows follow textlist2, columns
		/// textlist1. Memory grows with the product of both line counts.
		/// </summary>
		protected TLDiffText[] CompareLine(string[] textlist1, string[] textlist2, string newline)
		{
			try
			{
				long num = textlist1.Length + 1;
				long num2 = textlist2.Length + 1;
				TLDiffText[,] array = new TLDiffText[num2, num];
				long num3 = 0;
				while (num3 < array.GetLength(0))
				{
					long num4 = 0;
					while (num4 < array.GetLength(1))
					{
						array[num3, num4] = new TLDiffText();
						num4++;
					}
					num3++;
				}
				// Edges: reaching row n from nothing costs n additions, column n costs n
				// deletions.
				for (long num5 = 0; num5 < num2; num5++)
				{
					array[num5, 0].Distance = num5;
					array[num5, 0].Status = DiffStatus.eAdd;
				}
				for (long num6 = 0; num6 < num; num6++)
				{
					array[0, num6].Distance = num6;
					array[0, num6].Status = DiffStatus.eDelete;
				}
				for (long num7 = 1; num7 < num; num7++)
				{
					for (long num8 = 1; num8 < num2; num8++)
					{
						long distance = array[num8 - 1, num7].Distance + 1;
						long distance2 = array[num8, num7 - 1].Distance + 1;
						// MaxValue blocks the diagonal step unless the two lines are equal.
						long value = long.MaxValue;
						if (textlist1[num7 - 1] == textlist2[num8 - 1])
						{
							value = array[num8 - 1, num7 - 1].Distance;
						}
						// Ties prefer Add, then Delete, then Equal, which fixes how equal-cost
						// paths are reported.
						if (distance <= distance2 && distance <= value)
						{
							array[num8, num7].Distance = distance;
							array[num8, num7].Status = DiffStatus.eAdd;
						}
						else if (distance2 <= value)
						{
							array[num8, num7].Distance = distance2;
							array[num8, num7].Status = DiffStatus.eDelete;
						}
						else
						{
							array[num8, num7].Distance = value;
							array[num8, num7].Status = DiffStatus.eEqual;
						}
					}
				}
				num2--;
				num--;
				List<TLDiffText> list = new List<TLDiffText>();
				// Walks back from the bottom-right corner following each cell's status, so the
				// list is built in reverse.
				while (num2 > 0 || num > 0)
				{
					TLDiffText tLDiffText = new TLDiffText();
					switch (tLDiffText.Status = array[num2, num].Status)
					{
					case DiffStatus.eAdd:
						tLDiffText.Text = textlist2[num2 - 1] + newline;
						num2--;
						break;
					case DiffStatus.eDelete:
						tLDiffText.Text = textlist1[num - 1] + newline;
						num--;
						break;
					case DiffStatus.eEqual:
						tLDiffText.Text = textlist2[num2 - 1] + newline;
						num2--;
						num--;
						break;
					}
					list.Add(tLDiffText);
				}
				list.Reverse();
				array = null;
				return list.ToArray();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
		}

		/// <summary>
		/// Groups consecutive non-equal lines and, when both sides changed, replaces them with a
		/// character-level diff of the combined text.
		/// </summary>
		protected TLDiffText[] CompareChar(TLDiffText[] linediffs)
		{
			try
			{
				List<TLDiffText> list = new List<TLDiffText>();
				string text = string.Empty;
				string text2 = string.Empty;
				for (int i = 0; i < linediffs.Length; i++)
				{
					TLDiffText tLDiffText = linediffs[i];
					if (tLDiffText == null)
					{
						continue;
					}
					switch (tLDiffText.Status)
					{
					case DiffStatus.eAdd:
						text += tLDiffText.Text;
						break;
					case DiffStatus.eDelete:
						text2 += tLDiffText.Text;
						break;
					case DiffStatus.eEqual:
						list.Add(tLDiffText);
						continue;
					}
					// Keeps accumulating while the next line is also a change; flushes at the last
					// line or before an Equal line.
					if (i < linediffs.Length - 1 && linediffs[i + 1].Status != DiffStatus.eEqual)
					{
						continue;
					}
					if (!string.IsNullOrEmpty(text) && string.IsNullOrEmpty(text2))
					{
						list.Add(new TLDiffText(DiffStatus.eAdd, text));
						text = string.Empty;
					}
					else if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(text2))
					{
						list.Add(new TLDiffText(DiffStatus.eDelete, text2));
						text2 = string.Empty;
					}
					else
					{
						// When the character table (one cell per pair of characters) would exceed
						// 1000 x 1000 cells, the block is emitted whole as delete then add.
						if ((long)text2.Length * text.Length > 1000 * 1000)
						{
							list.Add(new TLDiffText(DiffStatus.eDelete, text2));
							list.Add(new TLDiffText(DiffStatus.eAdd, text));
						}
						else
						{
							// Deleted text is passed as the first (old) argument so Delete/Add
							// keep their meaning at character level.
							TLDiffText[] array = CompareChar(text2, text);
							if (array != null)
							{
								list.AddRange(array);
							}
							else
							{
								// A failed character diff keeps the block whole.
								list.Add(new TLDiffText(DiffStatus.eDelete, text2));
								list.Add(new TLDiffText(DiffStatus.eAdd, text));
							}
						}
						text2 = string.Empty;
						text = string.Empty;
					}
				}
				return list.ToArray();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
		}

		/// <summary>
		/// Same edit-distance scheme as CompareLine, one character per cell; each result item holds
		/// a single character.
		/// </summary>
		protected TLDiffText[] CompareChar(string text1, string text2)
		{
			try
			{
				int num = text1.Length + 1;
				int num2 = text2.Length + 1;
				TLDiffText[,] array = new TLDiffText[num2, num];
				for (int i = 0; i < array.GetLength(0); i++)
				{
					long num3 = 0;
					while (num3 < array.GetLength(1))
					{
						array[i, num3] = new TLDiffText();
						num3++;
					}
				}
				for (int j = 0; j < num2; j++)
				{
					array[j, 0].Distance = j;
					array[j, 0].Status = DiffStatus.eAdd;
				}
				for (int k = 0; k < num; k++)
				{
					array[0, k].Distance = k;
					array[0, k].Status = DiffStatus.eDelete;
				}
				for (int l = 1; l < num; l++)
				{
					for (int m = 1; m < num2; m++)
					{
						long distance = array[m - 1, l].Distance + 1;
						long distance2 = array[m, l - 1].Distance + 1;
						long value = long.MaxValue;
						if (text1[l - 1] == text2[m - 1])
						{
							value = array[m - 1, l - 1].Distance;
						}
						if (distance <= distance2 && distance <= value)
						{
							array[m, l].Distance = distance;
							array[m, l].Status = DiffStatus.eAdd;
						}
						else if (distance2 <= value)
						{
							array[m, l].Distance = distance2;
							array[m, l].Status = DiffStatus.eDelete;
						}
						else
						{
							array[m, l].Distance = value;
							array[m, l].Status = DiffStatus.eEqual;
						}
					}
				}
				num2--;
				num--;
				List<TLDiffText> list = new List<TLDiffText>();
				while (num2 > 0 || num > 0)
				{
					TLDiffText tLDiffText = new TLDiffText();
					switch (tLDiffText.Status = array[num2, num].Status)
					{
					case DiffStatus.eAdd:
						tLDiffText.Text = text2[num2 - 1].ToString();
						num2--;
						break;
					case DiffStatus.eDelete:
						tLDiffText.Text = text1[num - 1].ToString();
						num--;
						break;
					case DiffStatus.eEqual:
						tLDiffText.Text = text2[num2 - 1].ToString();
						num2--;
						num--;
						break;
					}
					list.Add(tLDiffText);
				}
				list.Reverse();
				array = null;
				return list.ToArray();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
		}
	}
}
