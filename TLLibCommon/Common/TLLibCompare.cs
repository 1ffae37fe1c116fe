/*
 * Diffs two documents' extracted text line by line and then character by character, and can open
 * both files in an external compare tool. Compare fetches text through Property.GetTexts and
 * CompareText splits it into lines. CompareLine builds an edit-distance table and walks it back
 * into add, delete and equal entries, and CompareChar merges each run of changed lines and
 * re-diffs it per character. Failures are logged and turn into a null result.
 */
namespace ObmeLix.Common
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows;
	using ObmeLix.Setting;
	using ObmeLix.Wrapper;

	public class TLLibCompare
	{
		/// <summary>
		/// Read by Open for the choice and path of the compare tool.
		/// </summary>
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
				// GetTexts is a lazy iterator, so the native extraction actually runs inside
				// CompareText's ToList, and its failures surface there.
				return CompareText(ObmeLix.Wrapper.Property.GetTexts(filepath1), ObmeLix.Wrapper.Property.GetTexts(filepath2));
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
			finally
			{
				// Forces a full collection after every call, success or failure, once the call's
				// diff tables are unreachable.
				GC.Collect();
			}
		}

		protected virtual TLDiffText[] CompareText(IEnumerable<StringPair> result1, IEnumerable<StringPair> result2)
		{
			try
			{
				// Each property's text is split on CRLF, CR or LF. Because Environment.NewLine
				// comes first, a CRLF pair on Windows splits once instead of leaving an empty line
				// between CR and LF.
				string[] newlines = new string[3]
				{
					Environment.NewLine,
					"\r",
					"\n"
				};
				List<string> textlist = new List<string>();
				// The lines of all properties are concatenated in order, with no marker between
				// properties.
				result1.ToList().ForEach(delegate (StringPair item)
				{
					textlist.AddRange(item.Value.Split(newlines, StringSplitOptions.None));
				});
				List<string> textlist2 = new List<string>();
				result2.ToList().ForEach(delegate (StringPair item)
				{
					textlist2.AddRange(item.Value.Split(newlines, StringSplitOptions.None));
				});
				// Environment.NewLine is appended to every output entry, so the rejoined texts
				// keep their line breaks.
				TLDiffText[] linediffs = CompareLine(textlist.ToArray(), textlist2.ToArray(), Environment.NewLine);
				return (linediffs == null) ? null : CompareChar(linediffs);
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
				// Splits on LF only, so a CR before it stays at the end of each line's text; only
				// LF is appended in the output.
				string[] textlist = text1.Split(separator);
				separator = new char[1]
				{
					'\n'
				};
				string[] textlist2 = text2.Split(separator);
				TLDiffText[] linediffs = CompareLine(textlist, textlist2, ('\n').ToString());
				return (linediffs == null) ? null : CompareChar(linediffs);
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
				// A nonzero HistoryCompareApp selects the user's own tool path; zero looks up
				// WinMerge through PathIO.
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
				// Both paths are passed in double quotes. Success only means Process.Start
				// returned an object, and disposing it releases the handle without closing the
				// tool.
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
		/// textlist1 is the old side (columns) and textlist2 the new side (rows). Cell [r, c] holds
		/// the fewest adds plus deletes that turn the first c old lines into the first r new ones,
		/// with matching lines free.
		/// </summary>
		protected TLDiffText[] CompareLine(string[] textlist1, string[] textlist2, string newline)
		{
			try
			{
				long len1 = textlist1.Length + 1;
				long len2 = textlist2.Length + 1;
				// The table holds (n+1)(m+1) objects, for example about 100 million for two
				// 10,000-line texts; an allocation failure is caught below and gives null.
				TLDiffText[,] table = new TLDiffText[len2, len1];
				long i = 0;
				while (i < table.GetLength(0))
				{
					long j = 0;
					while (j < table.GetLength(1))
					{
						table[i, j] = new TLDiffText();
						j++;
					}
					i++;
				}
				// The edge cells can only be reached by pure adds (first column) or pure deletes
				// (first row).
				for (long row = 0; row < len2; row++)
				{
					table[row, 0].Distance = row;
					table[row, 0].Status = DiffStatus.eAdd;
				}
				for (long col = 0; col < len1; col++)
				{
					table[0, col].Distance = col;
					table[0, col].Status = DiffStatus.eDelete;
				}
				for (long col = 1; col < len1; col++)
				{
					for (long row = 1; row < len2; row++)
					{
						long addDistance = table[row - 1, col].Distance + 1;
						long deleteDistance = table[row, col - 1].Distance + 1;
						// long.MaxValue marks lines that differ and is never incremented, so it
						// cannot overflow.
						long equalDistance = long.MaxValue;
						if (textlist1[col - 1] == textlist2[row - 1])
						{
							equalDistance = table[row - 1, col - 1].Distance;
						}
						// On a tie, add beats delete and both beat equal. So old ["a"] against new
						// ["b"] gives add at [1,1], then delete at [0,1], which reverse into
						// delete a, add b.
						if (addDistance <= deleteDistance && addDistance <= equalDistance)
						{
							table[row, col].Distance = addDistance;
							table[row, col].Status = DiffStatus.eAdd;
						}
						else if (deleteDistance <= equalDistance)
						{
							table[row, col].Distance = deleteDistance;
							table[row, col].Status = DiffStatus.eDelete;
						}
						else
						{
							table[row, col].Distance = equalDistance;
							table[row, col].Status = DiffStatus.eEqual;
						}
					}
				}
				// The walk starts at the bottom-right cell and takes one cell step per entry until
				// it reaches [0,0].
				len2--;
				len1--;
				List<TLDiffText> list = new List<TLDiffText>();
				while (len2 > 0 || len1 > 0)
				{
					TLDiffText diff = new TLDiffText();
					switch (diff.Status = table[len2, len1].Status)
					{
					case DiffStatus.eAdd:
						diff.Text = textlist2[len2 - 1] + newline;
						len2--;
						break;
					case DiffStatus.eDelete:
						diff.Text = textlist1[len1 - 1] + newline;
						len1--;
						break;
					case DiffStatus.eEqual:
						diff.Text = textlist2[len2 - 1] + newline;
						len2--;
						len1--;
						break;
					}
					list.Add(diff);
				}
				// Entries were collected last to first, so reversing them restores document order.
				list.Reverse();
				table = null;
				return list.ToArray();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
		}

		/// <summary>
		/// Passes equal lines through one by one. It buffers each run of consecutive add and delete
		/// lines until the next entry is equal or the array ends.
		/// </summary>
		protected TLDiffText[] CompareChar(TLDiffText[] linediffs)
		{
			try
			{
				List<TLDiffText> list = new List<TLDiffText>();
				string added = string.Empty;
				string deleted = string.Empty;
				for (int i = 0; i < linediffs.Length; i++)
				{
					TLDiffText linediff = linediffs[i];
					if (linediff == null)
					{
						continue;
					}
					switch (linediff.Status)
					{
					case DiffStatus.eAdd:
						added += linediff.Text;
						break;
					case DiffStatus.eDelete:
						deleted += linediff.Text;
						break;
					case DiffStatus.eEqual:
						list.Add(linediff);
						continue;
					}
					// The run goes on while the next entry is also a change.
					if (i < linediffs.Length - 1 && linediffs[i + 1].Status != DiffStatus.eEqual)
					{
						continue;
					}
					// A run of only adds or only deletes becomes one merged entry. A mixed run is
					// diffed by character, with the deleted text as the old side.
					if (!string.IsNullOrEmpty(added) && string.IsNullOrEmpty(deleted))
					{
						list.Add(new TLDiffText(DiffStatus.eAdd, added));
						added = string.Empty;
					}
					else if (string.IsNullOrEmpty(added) && !string.IsNullOrEmpty(deleted))
					{
						list.Add(new TLDiffText(DiffStatus.eDelete, deleted));
						deleted = string.Empty;
					}
					else
					{
						// When the character table (one cell per pair of characters) would exceed
						// 1000 x 1000 cells, the block is emitted whole as delete then add.
						if ((long)deleted.Length * added.Length > 1000 * 1000)
						{
							list.Add(new TLDiffText(DiffStatus.eDelete, deleted));
							list.Add(new TLDiffText(DiffStatus.eAdd, added));
						}
						else
						{
							// The output entries here are single characters, including the line
							// breaks carried in the buffered text.
							TLDiffText[] chardiffs = CompareChar(deleted, added);
							if (chardiffs != null)
							{
								list.AddRange(chardiffs);
							}
							else
							{
								// A failed character diff keeps the block whole.
								list.Add(new TLDiffText(DiffStatus.eDelete, deleted));
								list.Add(new TLDiffText(DiffStatus.eAdd, added));
							}
						}
						deleted = string.Empty;
						added = string.Empty;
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
		/// Uses the same table and walk as CompareLine, with int indices over the characters of
		/// text1 (old) and text2 (new). It gives one entry per character with no merging.
		/// </summary>
		protected TLDiffText[] CompareChar(string text1, string text2)
		{
			try
			{
				int len1 = text1.Length + 1;
				int len2 = text2.Length + 1;
				TLDiffText[,] table = new TLDiffText[len2, len1];
				for (int i = 0; i < table.GetLength(0); i++)
				{
					long j = 0;
					while (j < table.GetLength(1))
					{
						table[i, j] = new TLDiffText();
						j++;
					}
				}
				for (int row = 0; row < len2; row++)
				{
					table[row, 0].Distance = row;
					table[row, 0].Status = DiffStatus.eAdd;
				}
				for (int col = 0; col < len1; col++)
				{
					table[0, col].Distance = col;
					table[0, col].Status = DiffStatus.eDelete;
				}
				for (int col = 1; col < len1; col++)
				{
					for (int row = 1; row < len2; row++)
					{
						long addDistance = table[row - 1, col].Distance + 1;
						long deleteDistance = table[row, col - 1].Distance + 1;
						long equalDistance = long.MaxValue;
						if (text1[col - 1] == text2[row - 1])
						{
							equalDistance = table[row - 1, col - 1].Distance;
						}
						if (addDistance <= deleteDistance && addDistance <= equalDistance)
						{
							table[row, col].Distance = addDistance;
							table[row, col].Status = DiffStatus.eAdd;
						}
						else if (deleteDistance <= equalDistance)
						{
							table[row, col].Distance = deleteDistance;
							table[row, col].Status = DiffStatus.eDelete;
						}
						else
						{
							table[row, col].Distance = equalDistance;
							table[row, col].Status = DiffStatus.eEqual;
						}
					}
				}
				len2--;
				len1--;
				List<TLDiffText> list = new List<TLDiffText>();
				while (len2 > 0 || len1 > 0)
				{
					TLDiffText diff = new TLDiffText();
					switch (diff.Status = table[len2, len1].Status)
					{
					case DiffStatus.eAdd:
						diff.Text = text2[len2 - 1].ToString();
						len2--;
						break;
					case DiffStatus.eDelete:
						diff.Text = text1[len1 - 1].ToString();
						len1--;
						break;
					case DiffStatus.eEqual:
						diff.Text = text2[len2 - 1].ToString();
						len2--;
						len1--;
						break;
					}
					list.Add(diff);
				}
				list.Reverse();
				table = null;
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
