/*
 * Turns a search string into an ordered WordCondition array and tests text against it with a
 * left-to-right fold. Each keyword's hit is ANDed or ORed into the running result, while Start
 * resets the result to that hit.
 */
namespace ObmeLix.Common
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;

	public static class ManageWordConditions
	{
		/// <summary>
		/// Returns false for a null strs or an empty conditions array. A keyword counts as found
		/// when it occurs anywhere inside any element, ignoring case.
		/// </summary>
		public static bool IsContainWord(string[] strs, WordCondition[] conditions)
		{
			if (strs == null)
			{
				return false;
			}
			bool result = false;
			foreach (WordCondition wordCondition in conditions)
			{
				bool found = false;
				try
				{
					string keyword = wordCondition.Keyword;
					foreach (string text in strs)
					{
						if (text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
						{
							found = true;
						}
					}
				}
				catch (Exception ex)
				{
					Log.WriteLine(ex.ToString());
					// The finally below still folds found into the result, but the caller gets
					// this false.
					return false;
				}
				finally
				{
					// For a(Start), b(And), c(Or) with hits on a and c only, the result goes true,
					// then true AND false = false, then false OR true = true.
					switch (wordCondition.Condition)
					{
					case eCondition.eAnd:
						result &= found;
						break;
					case eCondition.eOr:
						result |= found;
						break;
					default:
						result = found;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// "|" separates OR groups; spaces (half or full width) inside a group join words with AND.
		/// E.g. "a b|c" gives a(Start), b(And), c(Or). Returns the count, or -1 on error.
		/// </summary>
		public static int CreateWordConditions(string keyword, out WordCondition[] keywords, bool isdatetime = false)
		{
			// Stays null on error. An empty keyword, or one made only of "|", gives zero groups,
			// an empty array and a return of 0.
			keywords = null;
			try
			{
				char[] separator = new char[2]
				{
					'　',
					' '
				};
				List<WordCondition> list = new List<WordCondition>();
				string[] groups = keyword.Split(new string[2]
				{
					" | ",
					"|"
				}, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < groups.Length; i++)
				{
					string group = groups[i].Trim(separator);
					// With isdatetime, a group that parses as a date becomes one keyword. It is
					// rewritten to a fixed format chosen by the most precise time part found, and
					// seconds are tested first because h:m:s text also matches h:m. A date that
					// matches none of these patterns keeps its trimmed text.
					if (isdatetime && DateTime.TryParse(group, out DateTime date))
					{
						if (Regex.Match(group, "\\d+?:\\d+?:\\d+?").Success)
						{
							group = date.ToString("yyyy/MM/dd HH:mm:ss");
						}
						else if (Regex.Match(group, "\\d+?:\\d+?").Success)
						{
							group = date.ToString("yyyy/MM/dd HH:mm");
						}
						else if (Regex.Match(group, "\\d+?/\\d+?").Success)
						{
							group = date.ToString("yyyy/MM/dd");
						}
						list.Add(new WordCondition(group, (i == 0) ? eCondition.eStart : eCondition.eOr));
						continue;
					}
					string[] words = group.Split(separator, StringSplitOptions.RemoveEmptyEntries);
					if (words.Length > 1)
					{
						for (int j = 0; j < words.Length; j++)
						{
							// The first word of a group starts with OR (or Start for the very
							// first), later words AND onto it.
							list.Add(new WordCondition(words[j], (i == 0 && j == 0) ? eCondition.eStart : ((j == 0) ? eCondition.eOr : eCondition.eAnd)));
						}
					}
					else
					{
						list.Add(new WordCondition(group, (i == 0) ? eCondition.eStart : eCondition.eOr));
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
