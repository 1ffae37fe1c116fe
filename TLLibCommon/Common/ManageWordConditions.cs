namespace ObmeLix.Common
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;

	public static class ManageWordConditions
	{
		/// <summary>
		/// Folds conditions left to right: eAnd and eOr combine with the running result, any other
		/// condition replaces it. Empty conditions give false.
		/// </summary>
		public static bool IsContainWord(string[] strs, WordCondition[] conditions)
		{
			if (strs == null)
			{
				return false;
			}
			bool flag = false;
			WordCondition[] array = conditions;
			foreach (WordCondition wordCondition in array)
			{
				bool flag2 = false;
				try
				{
					string keyword = wordCondition.Keyword;
					string[] array2 = strs;
					foreach (string text in array2)
					{
						// Case-insensitive substring match against any of the strings.
						if (text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
						{
							flag2 = true;
						}
					}
				}
				catch (Exception ex)
				{
					Log.WriteLine(ex.ToString());
					return false;
				}
				finally
				{
					// Runs in finally, so it also executes on the exception path, though that path
					// then returns false.
					switch (wordCondition.Condition)
					{
					case eCondition.eAnd:
						flag &= flag2;
						break;
					case eCondition.eOr:
						flag |= flag2;
						break;
					default:
						flag = flag2;
						break;
					}
				}
			}
			return flag;
		}

		/// <summary>
		/// "|" separates OR groups; spaces (half or full width) inside a group join words with AND.
		/// E.g. "a b|c" gives a(Start), b(And), c(Or). Returns the count, or -1 on error.
		/// </summary>
		public static int CreateWordConditions(string keyword, out WordCondition[] keywords, bool isdatetime = false)
		{
			keywords = null;
			try
			{
				char[] separator = new char[2]
				{
					'　',
					' '
				};
				List<WordCondition> list = new List<WordCondition>();
				string[] array = keyword.Split(new string[2]
				{
					" | ",
					"|"
				}, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < array.Length; i++)
				{
					string text = array[i].Trim(separator);
					// Date keywords are normalised to the precision typed, so "2020/1/5 9:30"
					// becomes "2020/01/05 09:30"; they are never split on spaces.
					if (isdatetime && DateTime.TryParse(text, out DateTime result))
					{
						if (Regex.Match(text, "\\d+?:\\d+?:\\d+?").Success)
						{
							text = result.ToString("yyyy/MM/dd HH:mm:ss");
						}
						else if (Regex.Match(text, "\\d+?:\\d+?").Success)
						{
							text = result.ToString("yyyy/MM/dd HH:mm");
						}
						else if (Regex.Match(text, "\\d+?/\\d+?").Success)
						{
							text = result.ToString("yyyy/MM/dd");
						}
						list.Add(new WordCondition(text, (i == 0) ? eCondition.eStart : eCondition.eOr));
						continue;
					}
					string[] array2 = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
					if (array2.Length > 1)
					{
						int num = array2.Length;
						for (int j = 0; j < num; j++)
						{
							// The first word of a group starts with OR (or Start for the very
							// first), later words AND onto it.
							list.Add(new WordCondition(array2[j], (i == 0 && j == 0) ? eCondition.eStart : ((j == 0) ? eCondition.eOr : eCondition.eAnd)));
						}
					}
					else
					{
						list.Add(new WordCondition(text, (i == 0) ? eCondition.eStart : eCondition.eOr));
					}
				}
				keywords = list.ToArray();
				return keywords.Length;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return -1;
			}
		}
	}
}
