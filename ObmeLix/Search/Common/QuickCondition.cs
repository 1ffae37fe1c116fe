/*
 * Builds a free-text search condition in two forms. For the Windows Search index, the index's own
 * query helper turns the escaped user text into a WHERE fragment. For the program's own database,
 * the condition becomes a parameterized LIKE clause. Both forms take an optional leading AND/OR
 * and a NOT when the negation flag is set.
 */
using Microsoft.Search.Interop;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using ObmeLix.Common;

namespace ObmeLix.Search.Common
{
	//通常検索
	public class QuickCondition : SearchCondition
	{
		public QuickCondition() { }

		public QuickCondition(bool andflg, bool notflg, string property, PropertyItemFormat format, string value)
			: base(andflg, notflg, property, value, format, SearchFilter.eAllText)
		{
		}

		//全文検索用のSQL文を作成する
		private string CreateAllTextSQLWhere()
		{
			try
			{
				string sql = string.Empty;
				var manager = (CSearchManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("7D096C5F-AC08-4F1F-BEB7-5C22C517CE39")));
				var catalog = manager.GetCatalog("SystemIndex");
				var query_helper = catalog.GetQueryHelper();
				// The query helper returns a full SELECT statement, so only the condition text
				// after the first "WHERE " is kept. That lets it be combined with the other
				// conditions.
				sql = query_helper.GenerateSQLFromUserQuery(this.EscapedValue);

				//WHERE以降の条件部分のみを取り出す
				int indexWhere = sql.IndexOf("WHERE ") + ("WHERE ").Length;
				sql = sql.Substring(indexWhere);
				return sql;
			}

			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return "";
			}
		}

		public override string GetWindowsSearchQuery(bool logical)
		{
			var allText = CreateAllTextSQLWhere();
			if (NotFlg) {
				if (string.IsNullOrEmpty(allText) ) {
					// With negation but no usable fragment, a condition on System.FileName being
					// null is emitted in place of an empty result.
					allText += "System.FileName IS NULL";
				} else {
					allText = string.Format("NOT {0}", allText);
				}
			}

			if (string.IsNullOrEmpty(allText))
				return string.Empty;

			// For example, AndFlg true, logical true and fragment "x" give "AND (x)". With logical
			// false the keyword is empty and the outer Trim drops the leading space.
			return string.Format("{0} ({1})", logical ? (AndFlg ? "AND" : "OR") : "", allText.Trim()).Trim();
		}

		//自前DBを検索する文字列を取得
		public override string GetOwnSearchQuery(bool logical, ref Dictionary<string, string> props)
		{
			var propname = "prop" + GetHashCode().ToString();
			// The parameter is keyed by this condition's hash code in the shared props dictionary
			// and wrapped in asterisks for a contains match. It is stored even when Value is
			// empty, though no clause is then returned.
			props[propname] = string.Format("*{0}*", this.Value);

			string query = string.Empty;
			if (string.IsNullOrEmpty(this.Value) == false) {
				query = string.Format("`{0}`.NORMALIZE LIKE @{1}", "Andor.SearchManager.AllText", propname);
			} else {
				return string.Empty;
			}

			if (NotFlg)
				query = "NOT " + query;

			return (logical ? (AndFlg ? "AND " : "OR ") : "") + query;
		}
	}
}
