/*
 * Tells saved-search files apart by their file extension, which is compared without regard to
 * case.
 */
using ObmeLix.Common;

namespace ObmeLix.Search.Common
{
	//保存した検索（search-msファイル）
	public static class MSFileDataManager
	{
		public static bool IsMSFile(string path)
		{
			return string.Compare(PathIO.GetFileExt(path), Const.SEARCHMS_FILEEXT, true) == 0;
		}
	}
}
