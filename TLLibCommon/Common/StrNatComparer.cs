/*
 * Orders strings naturally: runs of digits are compared by numeric value, and other characters one
 * by one in the current culture, with case optionally ignored. The object overload turns both
 * arguments into strings and uses the same rule.
 */
namespace ObmeLix.Common
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// 数字部分を数値として比較する自然順の文字列比較クラスです。
	/// </summary>
	public class StrNatComparer : IComparer, IComparer<string>
	{
		private readonly bool ignorecase;

		public StrNatComparer(bool ignorecase)
		{
			this.ignorecase = ignorecase;
		}

		/// <summary>
		/// 文字列を自然順で比較します。
		/// </summary>
		/// <param name="a">文字列1</param>
		/// <param name="b">文字列2</param>
		/// <returns>比較結果</returns>
		public virtual int Compare(string a, string b)
		{
			if (a == null || b == null) return string.Compare(a, b, StringComparison.Ordinal);
			int i = 0, j = 0;
			while (i < a.Length && j < b.Length)
			{
				if (char.IsDigit(a[i]) && char.IsDigit(b[j]))
				{
					//■連続する数字を数値として比較
					int si = i, sj = j;
					while (i < a.Length && char.IsDigit(a[i])) i++;
					while (j < b.Length && char.IsDigit(b[j])) j++;
					// Leading zeros are dropped, so the longer run is the larger number; "007" and
					// "7" both become "7", compare equal, and scanning goes on.
					string na = a.Substring(si, i - si).TrimStart('0');
					string nb = b.Substring(sj, j - sj).TrimStart('0');
					if (na.Length != nb.Length) return na.Length < nb.Length ? -1 : 1;
					int ret = string.CompareOrdinal(na, nb);
					if (ret != 0) return ret;
				}
				else
				{
					int ret = string.Compare(a, i, b, j, 1, ignorecase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
					if (ret != 0) return ret;
					i++;
					j++;
				}
			}
			// Once either string runs out, the one with characters left sorts later; "a1" against
			// "a1b" gives -1.
			return (a.Length - i).CompareTo(b.Length - j);
		}

		/// <summary>
		/// オブジェクトを文字列として自然順で比較します。
		/// </summary>
		/// <param name="a">オブジェクト1</param>
		/// <param name="b">オブジェクト2</param>
		/// <returns>比較結果</returns>
		public virtual int Compare(object a, object b)
		{
			return Compare(a?.ToString(), b?.ToString());
		}
	}
}
