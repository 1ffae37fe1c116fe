/*
 * Plain settable data for one row of search conditions and one row of folders to search; a new
 * condition starts as AND over all text with empty text, and each row starts valid.
 */
using ObmeLix.Common;
using ObmeLix.Search.Common;

namespace ObmeLix.UI.Search
{
	/// <summary>
	/// 検索条件の一行
	/// </summary>
	public class UIConditionItem
	{
		public LogicType LogicType { get; set; } = LogicType.eAnd;
		public SearchFilter Filter { get; set; } = SearchFilter.eAllText;
		public SystemPropertyItem SelectProperty { get; set; }
		public string SearchText { get; set; } = string.Empty;
		public object EnumItem { get; set; }
		public bool IsValid { get; set; } = true;
	}

	/// <summary>
	/// 検索対象フォルダの一行
	/// </summary>
	public class UIIncludeFolderItem
	{
		public string FolderPath { get; set; } = string.Empty;
		public bool IsValid { get; set; } = true;
	}
}
