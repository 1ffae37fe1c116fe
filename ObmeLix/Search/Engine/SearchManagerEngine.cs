/*
 * Searches the own index database. Conditions come either from a saved-search tree, which
 * GetConditions flattens into a list, or from a single keyword. GetWhere turns the folders and
 * conditions into one WHERE text, collecting parameter values in props and adding a LEFT JOIN for
 * each property table named in that text. Search adds the SELECT and optional ORDER BY, and
 * GroupBy lets each group wrap the query. Run executes the result through Core.Database.Search and
 * fills Results. KeywordCondition and GetConditions are internal, so WindowsSearchEngine builds
 * its conditions the same way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ObmeLix.Common;
using ObmeLix.Search.Common;
using ObmeLix.Search.Data;
using ObmeLix.Setting;

namespace ObmeLix.Search.Engine
{
	/// <summary>
	/// Searches the own index (SearchDirManager's SQLite file) with the SQL that the conditions
	/// write: MASTER joined with one table a property, values as parameters.
	/// </summary>
	public class SearchManagerEngine : SearchEngine
	{
		public override bool Enable
		{
			get { return TLSetting.System.OwnSearchEnable; }
		}

		//インデックス対象フォルダ内のみ検索可能
		public override bool IsSearchable(IEnumerable<string> dirs)
		{
			// Empty entries are skipped, and every other folder must lie under some included
			// folder; a list that is empty or holds only empty entries counts as searchable.
			return dirs.Where(dir => string.IsNullOrEmpty(dir) == false)
				.All(dir => TLSetting.SearchDir.Includes.Any(include => PathIO.IsSubFolder(include.Key, dir)));
		}

		public override bool CheckExistPropertyTables(string property)
		{
			// An empty property or a full-text property needs no property table, so either one
			// passes.
			if (string.IsNullOrEmpty(property) || SystemProperty.IsFullTextSystemProperty(property))
				return true;
			using (var db = new Core.Database.Search()) {
				return db.ExistIndexProperty(property);
			}
		}

		public override bool CheckExistPropertyTables(GroupCondition[] groups, SearchCondition[] wheres)
		{
			// Only range and group conditions need a property table, and one missing table makes
			// the whole check fail.
			return groups.Concat(wheres).All(condition => !(condition is RangeCondition || condition is GroupCondition) || CheckExistPropertyTables(condition.Property));
		}

		public override bool GroupBy(GroupCondition[] groups, SearchCondition[] wheres, SearchDirectory[] dirs)
		{
			var props = new Dictionary<string, string>();
			var joins = new Dictionary<string, string>();
			var where = GetWhere(wheres, dirs.Select(dir => dir.Dir), ref joins, ref props);
			// The groups wrap the query in array order, each one receiving the text built so far
			// and sharing the same joins and props.
			var sql = groups.Aggregate(where, (query, group) => group.GetOwnSearchQuery(query, ref joins, ref props));
			return Run(sql, props);
		}

		public override bool Search(MSConditionData data, ScopePath[] dirs)
		{
			var conditions = new List<SearchCondition>();
			if (!GetConditions(data, true, conditions))
				return false;
			// Only the paths are passed on, and GetWhere searches each one with recursion on.
			return Search(conditions.ToArray(), dirs.Select(dir => dir.Path), null, true, 0);
		}

		public override bool SearchFromSWAddin(string[] folderPath, string keyword, string propertyName, string columnpropName, bool isAcending, int count, bool notflg = false)
		{
			return Search(new[] { KeywordCondition(keyword, propertyName, notflg) }, folderPath, columnpropName, isAcending, count);
		}

		//キーワード検索の条件（プロパティ指定なしは全文）
		internal static SearchCondition KeywordCondition(string keyword, string propertyName, bool notflg)
		{
			// With no property, or with a full-text property, the keyword becomes a word match
			// over the text; any other property gets a contains match on that property.
			if (string.IsNullOrEmpty(propertyName) || SystemProperty.IsFullTextSystemProperty(propertyName))
				return new QuickCondition(true, notflg, propertyName, PropertyItemFormat.eWordMatch, keyword);
			return new PropertyCondition(true, notflg, propertyName, keyword);
		}

		private bool Search(SearchCondition[] conditions, IEnumerable<string> dirs, string column, bool isAcending, int count)
		{
			var props = new Dictionary<string, string>();
			var joins = new Dictionary<string, string>();
			var where = GetWhere(conditions, dirs, ref joins, ref props);
			// Sorting is added only when the column has a table in the index and is not full text;
			// otherwise no ORDER BY is written.
			if (string.IsNullOrEmpty(column) == false && CheckExistPropertyTables(column) && SystemProperty.IsFullTextSystemProperty(column) == false) {
				// Setting the join by key keeps one join per table, even when a condition has
				// already joined it.
				joins[column] = string.Format("LEFT JOIN `{0}` ON MASTER.ID = `{0}`.ID", column);
				where += string.Format(" ORDER BY `{0}`.NORMALIZE {1}", column, isAcending ? "ASC" : "DESC");
			}
			// DISTINCT keeps a file once even when a joined table has several rows for it.
			return Run("SELECT DISTINCT MASTER.PATH FROM MASTER " + joins.Values.JoinString(" ") + " WHERE " + where, props, count);
		}

		//フォルダと条件のWHERE文（条件のテーブルはLEFT JOINに加える）
		private string GetWhere(IEnumerable<SearchCondition> conditions, IEnumerable<string> dirs, ref Dictionary<string, string> joins, ref Dictionary<string, string> props)
		{
			var where = string.Empty;
			// The second and later folders are joined with a connective, because where.Length > 0
			// is passed as the logical flag.
			foreach (var dir in dirs.Where(dir => string.IsNullOrEmpty(dir) == false))
				where += new SearchDirectory(dir, true).GetOwnSearchQuery(where.Length > 0, ref props);
			where = where.Length > 0 ? "(" + where + ")" : "1 = 1";

			foreach (var condition in conditions) {
				// Each condition writes its own leading AND or OR, and a condition that yields an
				// empty query is skipped.
				var query = condition.GetOwnSearchQuery(true, ref props);
				if (string.IsNullOrEmpty(query))
					continue;
				// Each `name`.NORMALIZE in the fragment names a table to join; for example,
				// `System.Author`.NORMALIZE adds LEFT JOIN `System.Author` ON MASTER.ID =
				// `System.Author`.ID.
				foreach (Match match in Regex.Matches(query, "`([^`]+)`\\.NORMALIZE"))
					joins[match.Groups[1].Value] = string.Format("LEFT JOIN `{0}` ON MASTER.ID = `{0}`.ID", match.Groups[1].Value);
				where += " " + query;
			}
			return where;
		}

		private bool Run(string sql, Dictionary<string, string> props, int count = 0)
		{
			// Results are cleared first, so a failed run leaves them empty.
			this.Results.Clear();
			using (var db = new Core.Database.Search()) {
				// The index tables are created if needed before the query runs; a failure there,
				// or a null result, takes its message from Error.
				var paths = db.CreateTable() ? db.SearchIndex(sql, props, count) : null;
				if (paths == null) {
					this.ErrorMessage = Error.GetMessageText(true);
					return false;
				}
				this.Results.AddRange(paths);
				return true;
			}
		}

		//条件ツリーを検索条件に変換
		internal static bool GetConditions(MSConditionData data, bool andflg, List<SearchCondition> conditions)
		{
			// A null tree adds nothing and counts as success.
			if (data == null)
				return true;
			if (data.Type != LogicType.eLeaf)
				return data.Children.All(child => GetConditions(child, data.Type == LogicType.eAnd, conditions));

			var output = data.GetOutputCondition();
			switch (output.Filter) {
			case SearchFilter.eAllText:
			case SearchFilter.eNotAllText:
				// eNotAllText maps to the NOT flag of the quick condition.
				conditions.Add(new QuickCondition(andflg, output.Filter == SearchFilter.eNotAllText, output.PropertyName, PropertyItemFormat.eWordMatch, output.SearchText));
				return true;
			case SearchFilter.eSFilter_Greater:
			case SearchFilter.eSFilter_GreaterEqual:
			case SearchFilter.eSFilter_Less:
			case SearchFilter.eSFilter_LessEqual:
				var property = SystemProperty.GetProperty(output.PropertyName);
				// Range comparisons use the property system's format for the property, or text
				// when the property is unknown.
				conditions.Add(new RangeCondition(andflg, output.PropertyName, output.SearchText, property?.Format ?? PropertyItemFormat.eText, output.Filter));
				return true;
			default:
				// Every other filter, equality filters included, becomes a contains match, and
				// only NotContaion and NotEqual set the NOT flag.
				conditions.Add(new PropertyCondition(andflg, output.Filter == SearchFilter.eSFilter_NotContaion || output.Filter == SearchFilter.eSFilter_NotEqual, output.PropertyName, output.SearchText));
				return true;
			}
		}

		/// <summary>
		/// A keyword in one property's value (the task pane's property search).
		/// </summary>
		private class PropertyCondition : SearchCondition
		{
			public PropertyCondition(bool andflg, bool notflg, string property, string value)
				: base(andflg, notflg, property, value, PropertyItemFormat.eText, SearchFilter.eSFilter_Contain)
			{
			}

			public override string GetWindowsSearchQuery(bool logical)
			{
				// For example, AND with NOT on System.Author and the value O'Neil gives "AND NOT
				// System.Author LIKE '%O''Neil%'". Trim removes the leading space when logical is
				// false.
				return string.Format("{0} {1}{2} LIKE '%{3}%'", logical ? (AndFlg ? "AND" : "OR") : "", NotFlg ? "NOT " : "", Property, EscapedValue).Trim();
			}

			public override string GetOwnSearchQuery(bool logical, ref Dictionary<string, string> props)
			{
				// The parameter name comes from this object's hash code, so repeated calls on one
				// condition reuse the name and overwrite its value.
				var propname = "prop" + GetHashCode().ToString();
				// The raw Value is wrapped in asterisks; as a bound parameter it needs no quote
				// escaping.
				props[propname] = string.Format("*{0}*", Value);
				return (logical ? (AndFlg ? "AND " : "OR ") : "") + (NotFlg ? "NOT " : "") + string.Format("`{0}`.NORMALIZE LIKE @{1}", Property, propname);
			}
		}
	}
}
