/*
 * Sends each request to the first Office handler, checked in the order Word, Excel, PowerPoint,
 * that accepts the file extensions. Compare and Open return null or false when no handler accepts
 * them.
 */
namespace ObmeLix
{
	public class TLLibOfficeCompare : Common.TLLibCompare
	{
		private Office.MSOffice[] officelist = null;

		public TLLibOfficeCompare(Setting.UserSettingData user, Setting.SystemSettingData system) : base(user, system)
		{
			// When settings list an extension for more than one handler, the earlier handler in
			// this array wins.
			officelist = new Office.MSOffice[] { new Office.MSWord(user, system), new Office.MSExcel(user, system), new Office.MSPowerPoint(user, system)};
		}

		public override bool IsCompare(string ext)
		{
			foreach(var item in officelist)
			{
				if (item.IsCompare(ext))
					return true;
			}
			return false;
		}

		public override ObmeLix.Common.TLDiffText[] Compare(string filepath1, string filepath2)
		{
			foreach (var item in officelist)
			{
				// Both files must belong to the same handler. A .docx paired with an .xlsx matches
				// none, so the result is null.
				if (item.IsCompare(ObmeLix.Common.PathIO.GetFileExt(filepath1)) && item.IsCompare(ObmeLix.Common.PathIO.GetFileExt(filepath2)))
				{
					return item.Compare(filepath1, filepath2);
				}
			}
			return null;
		}

		public override bool IsOpen(string ext)
		{
			foreach (var item in officelist)
			{
				if (item.IsOpen(ext))
					return true;
			}
			return false;
		}
		public override bool Open(string filepath1, string filepath2)
		{
			foreach (var item in officelist)
			{
				if (item.IsOpen(ObmeLix.Common.PathIO.GetFileExt(filepath1)) && item.IsOpen(ObmeLix.Common.PathIO.GetFileExt(filepath2)))
				{
					return item.Open(filepath1, filepath2);
				}
			}
			return false;
		}
	}
}
