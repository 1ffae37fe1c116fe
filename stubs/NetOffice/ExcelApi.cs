// Stand-in for NetOffice's ExcelApi (ExcelApi.dll), the wrapper of Excel's COM objects: only the
// types and members its callers use. No instance can be had: Application's constructor fails as
// without Excel, so the other members are never reached.
using System.Collections;

namespace NetOffice.ExcelApi
{
	public class Application : COMObject
	{
		public Application()
		{
			throw NotAvailable("Excel.Application");
		}

		public Workbooks Workbooks { get; }
		public Windows Windows { get; }
		public bool Visible { get; set; }
	}

	public class Workbooks
	{
		internal Workbooks()
		{
		}

		public Workbook Open(string filename, object updateLinks, object readOnly)
		{
			throw COMObject.NotAvailable("Excel.Application");
		}
	}

	public class Workbook : COMObject
	{
		internal Workbook()
		{
		}

		public string Name { get; }
		public Sheets Sheets { get; }
		public bool Saved { get; set; }
	}

	public class Sheets : IEnumerable
	{
		internal Sheets()
		{
		}

		public object this[object index]
		{
			get { throw COMObject.NotAvailable("Excel.Application"); }
		}

		public IEnumerator GetEnumerator()
		{
			throw COMObject.NotAvailable("Excel.Application");
		}
	}

	public class Worksheet
	{
		internal Worksheet()
		{
		}

		public string Name { get; }
		public Range Cells { get; }
	}

	public class Range
	{
		internal Range()
		{
		}

		public Range this[object rowIndex, object columnIndex]
		{
			get { throw COMObject.NotAvailable("Excel.Application"); }
		}

		public int Row { get; }
		public int Column { get; }
		/// <summary>
		/// NetOffice's Range.Value can also be set; this stub declares it read-only.
		/// </summary>
		public object Value { get; }
		public object Text { get; }
		public object MergeCells { get; }
		public Range MergeArea { get; }
		public Comment Comment { get; }

		public Range SpecialCells(Enums.XlCellType type)
		{
			throw COMObject.NotAvailable("Excel.Application");
		}

		public Comment AddComment(object text)
		{
			throw COMObject.NotAvailable("Excel.Application");
		}
	}

	public class Comment
	{
		internal Comment()
		{
		}

		public bool Visible { get; set; }

		public string Text()
		{
			throw COMObject.NotAvailable("Excel.Application");
		}

		public string Text(object text)
		{
			throw COMObject.NotAvailable("Excel.Application");
		}
	}

	public class Windows
	{
		internal Windows()
		{
		}

		public bool SyncScrollingSideBySide { get; set; }

		public bool CompareSideBySideWith(object windowName)
		{
			throw COMObject.NotAvailable("Excel.Application");
		}

		public bool ResetPositionsSideBySide()
		{
			throw COMObject.NotAvailable("Excel.Application");
		}
	}
}

namespace NetOffice.ExcelApi.Enums
{
	public enum XlCellType
	{
		xlCellTypeLastCell = 11
	}
}
