/*
 * Holds a column's canonical name and two widths, a double and an int; while a stored width is
 * negative, its getter returns the matching Const default instead.
 */
namespace ObmeLix.Common
{
	public struct ColumnHeaderInfo
	{
		private double _Width;

		private int _WidthForSW;

		public double Width
		{
			get
			{
				return (_Width < 0.0) ? Const.DefaultColumnWidth : _Width;
			}
			set
			{
				_Width = value;
			}
		}

		public string CanonicalName
		{
			get;
			set;
		}

		public int WidthForSW
		{
			get
			{
				return (_WidthForSW < 0) ? Const.DefaultColumnWidthForSW : _WidthForSW;
			}
			set
			{
				_WidthForSW = value;
			}
		}

		public ColumnHeaderInfo(string canonicalName, double width, int widthSW)
		{
			this = default(ColumnHeaderInfo);
			Width = width;
			CanonicalName = canonicalName;
			WidthForSW = widthSW;
		}

		public ColumnHeaderInfo(ColumnHeaderInfo info)
		{
			// Copying goes through the getters, so the copy stores resolved widths: a source width
			// of -1 becomes the default in the copy, not -1.
			this = default(ColumnHeaderInfo);
			Width = info.Width;
			CanonicalName = info.CanonicalName;
			WidthForSW = info.WidthForSW;
		}
	}
}
