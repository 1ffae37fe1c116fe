/*
 * Builds Windows Search SQL from folders and conditions and runs it through the Search.CollatorDSO
 * OLE DB provider. GetSelect makes a SCOPE clause from the folders, appends each condition's
 * fragment and takes the catalog from the first folder. Search and SearchFromSWAddin borrow the
 * own engine's condition conversion, so both engines read a tree or a keyword alike. Run opens a
 * new connection for each query, reads System.ItemUrl and stores local paths in Results.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using ObmeLix.Common;
using ObmeLix.Search.Common;
using ObmeLix.Search.Data;

namespace ObmeLix.Search.Engine
{
	/// <summary>
	/// Searches the Windows Search index (SystemIndex, or the file server's for UNC folders)
	/// through its OLE DB provider with the SQL that the conditions write.
	/// </summary>
	public class WindowsSearchEngine : SearchEngine
	{
		private const string ConnectionString = "Provider=Search.CollatorDSO;Extended Properties='Application=Windows';";

		public override bool GroupBy(GroupCondition[] groups, SearchCondition[] wheres, SearchDirectory[] dirs)
		{
			// The groups wrap the select in array order, each one receiving the text built so far.
			var sql = groups.Aggregate(GetSelect(wheres, dirs, string.Empty), (query, group) => group.GetWindowsSearchQuery(query));
			return Run(sql);
		}

		public override bool Search(MSConditionData data, ScopePath[] dirs)
		{
			var conditions = new List<SearchCondition>();
			if (!SearchManagerEngine.GetConditions(data, true, conditions))
				return false;
			// Unlike the own engine, this path gives each folder its own recursion setting.
			return Run(GetSelect(conditions, dirs.Select(dir => new SearchDirectory(dir.Path, !dir.NonRecursive)).ToArray(), string.Empty));
		}

		public override bool SearchFromSWAddin(string[] folderPath, string keyword, string propertyName, string columnpropName, bool isAcending, int count, bool notflg = false)
		{
			// The column name goes unquoted into ORDER BY, and a count of 0 or less means no TOP
			// clause.
			var order = string.IsNullOrEmpty(columnpropName) ? string.Empty : string.Format(" ORDER BY {0} {1}", columnpropName, isAcending ? "ASC" : "DESC");
			var top = count > 0 ? string.Format("TOP {0} ", count) : string.Empty;
			var dirs = folderPath.Where(dir => string.IsNullOrEmpty(dir) == false).Select(dir => new SearchDirectory(dir, true)).ToArray();
			// ORDER BY is appended after the WHERE clause that GetSelect returns.
			return Run(GetSelect(new[] { SearchManagerEngine.KeywordCondition(keyword, propertyName, notflg) }, dirs, top) + order);
		}

		private static string GetSelect(IEnumerable<SearchCondition> conditions, SearchDirectory[] dirs, string top)
		{
			// Folders whose query is empty are dropped, and the rest are joined with OR.
			var scope = dirs.Select(dir => dir.GetWindowsSearchQuery()).Where(query => query.Length > 0).JoinString(" OR ");
			// With no scope at all, the query falls back to SCOPE='file:'.
			var where = string.Format("({0})", scope.Length > 0 ? scope : "SCOPE='file:'");
			foreach (var condition in conditions)
				where += " " + condition.GetWindowsSearchQuery(true);
			// Only the first folder chooses the catalog; with no folders the catalog is
			// SystemIndex.
			var from = dirs.Length > 0 ? dirs[0].GetFromQuery() : "SystemIndex";
			return string.Format("SELECT {0}System.ItemUrl FROM {1} WHERE {2}", top, from, where.Trim());
		}

		private bool Run(string sql)
		{
			// Results are cleared first, so each run holds only its own rows.
			this.Results.Clear();
			try {
				using (var connection = new OleDbConnection(ConnectionString))
				using (var command = new OleDbCommand(sql, connection)) {
					connection.Open();
					using (var reader = command.ExecuteReader()) {
						while (reader.Read()) {
							var url = reader.GetValue(0) as string;
							// Null, non-string and empty URLs are skipped, and LocalPath turns a
							// file: URL into a file system path.
							if (string.IsNullOrEmpty(url) == false)
								this.Results.Add(new Uri(url).LocalPath);
						}
					}
				}
				return true;
			}
			catch (Exception ex) {
				// Any failure is logged and its message is kept in ErrorMessage, so callers see
				// false instead of an exception.
				Log.WriteLine(ex.ToString());
				this.ErrorMessage = ex.Message;
				return false;
			}
		}
	}
}
