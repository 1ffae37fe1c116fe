/*
 * Orders objects by the text of the property named in a SortDescription. It uses StrNatComparer's
 * comparison and negates it for any direction other than ascending.
 */
namespace ObmeLix.Common
{
	using System.ComponentModel;

	public class MutexListItemCompare : StrNatComparer
	{
		private readonly SortDescription sortdesc;

		public MutexListItemCompare(SortDescription sortdesc)
			: base(true)
		{
			this.sortdesc = sortdesc;
		}

		public override int Compare(string a, string b)
		{
			return base.Compare(a, b) * ((sortdesc.Direction != ListSortDirection.Ascending) ? (-1) : 1);
		}

		public override int Compare(object a, object b)
		{
			// A missing property or a null value compares as an empty string.
			string valueA = a.GetType().GetProperty(sortdesc.PropertyName)?.GetValue(a)?.ToString() ?? string.Empty;
			string valueB = b.GetType().GetProperty(sortdesc.PropertyName)?.GetValue(b)?.ToString() ?? string.Empty;
			return Compare(valueA, valueB);
		}
	}
}
