/*
 * Holds the range and grouping conditions for both query targets. At construction, RangeCondition
 * maps its filter to a direction flag (OverFlg) and an inclusiveness flag (equal_flg). It then
 * renders them either as an inline literal comparison for Windows Search, formatted by the
 * property's value type, or as a parameterized comparison for the own database, adding values to
 * the shared props dictionary. GroupCondition produces no ordinary condition. Instead it wraps an
 * outer query: a GROUP ON ... OVER clause for Windows Search, or a SELECT DISTINCT with
 * accumulated LEFT JOINs for the own database, optionally narrowed to one year or month.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ObmeLix.Common;

namespace ObmeLix.Search.Common
{
	// Range, Greater, Less
	public class RangeCondition : SearchCondition
	{
		/// <summary>
		/// OverFlg picks greater-than or less-than, and equal_flg adds the equality case, so
		/// together they select one of &gt;, &gt;=, &lt; or &lt;=.
		/// </summary>
		public bool OverFlg = true; //	over   true ... > ,  less   false ... <
		protected bool equal_flg = true;
		private MSResultType type = MSResultType.eNormal;

		public RangeCondition()
		{

		}

		public bool EqualFlg{ get { return this.equal_flg; } }

		public RangeCondition(bool andflg, string property, string value, PropertyItemFormat format, SearchFilter filter, MSResultType type = MSResultType.eNormal)
			: base(andflg, false, property, value, format, filter)
		{
			// 大数フラグ(> : true, < : false)
			switch (filter) {
			case SearchFilter.eSFilter_Greater:
			case SearchFilter.eSFilter_GreaterEqual:
				{
					OverFlg = true;
					break;
				}
			default:
				{
					OverFlg = false;
					break;
				}
			}

			// 等しい条件(>= : true, > : false)
			switch (filter) {
			case SearchFilter.eSFilter_GreaterEqual:
			case SearchFilter.eSFilter_LessEqual:
				{
					equal_flg = true;
					break;
				}
			default:
				{
					equal_flg = false;
					break;
				}
			}

			this.type = type;
		}

		/// <summary>
		/// Here the second flag chooses the direction rather than negation: true gives "&lt;=" and
		/// false gives "&gt;=". The comparison is always inclusive, and the base negation flag is
		/// passed as false.
		/// </summary>
		public RangeCondition(bool andflg, bool isnotflg, string property, string value, PropertyItemFormat format, SearchFilter filter, MSResultType type = MSResultType.eNormal)
			: base(andflg, false, property, value, format, filter)
		{
			//大数フラグ(> : true, < : false)
			OverFlg = isnotflg ? false : true;

			//	等しい条件( >= : true, > : false)
			equal_flg = true;

			this.type = type;
		}

		public override MSResultType MsResultType
		{
			get { return this.type; }
		}

		//比較関数
		public override bool Equal(object obj)
		{
			// Two range conditions are equal only when the base comparison agrees and both the
			// direction and inclusiveness flags match.
			if (base.Equal(obj) == false)
				return false;

			RangeCondition tmp = obj as RangeCondition;
			if (tmp == null)
				return false;

			if (OverFlg != tmp.OverFlg)
				return false;

			if (equal_flg != tmp.equal_flg)
				return false;

			return true;
		}

		#region 検索条件生成

		//WindowsSearchで利用するクエリーを取得
		public override string GetWindowsSearchQuery(bool logical)
		{
			WindowSearchPropValueType type;
			// If the property's Windows Search value type can't be determined, no condition is
			// produced.
			if (GetPropertyTypeForWindowsSearch(out type) == false)
				return string.Empty;

			string query;
			switch (type) {
			case WindowSearchPropValueType.eDateTime:
				//valueが日付型
				int year, month, day, hour, minute, second;
				if (Utility.GetDateValue(this.Value, out year, out month, out day, out hour, out minute, out second) == false) {
					return string.Empty;
				}
				// Parts missing from the parsed date take their earliest value. Month or day 0
				// become 1, and hour, minute or second -1 become 0, so year 2010 with everything
				// else missing compares against 2010/01/01 00:00:00.
				DateTime rangeDateTime = new DateTime(year, month == 0 ? 1 : month, day == 0 ? 1 : day, hour == -1 ? 0 : hour, minute == -1 ? 0 : minute, second == -1 ? 0 : second);
				// The value is treated as local time and converted to UTC before it is written as
				// a quoted literal.
				rangeDateTime = TimeZone.CurrentTimeZone.ToUniversalTime(rangeDateTime);
				query = string.Empty;
				if (this.equal_flg)
				{
					query = this.OverFlg ? "{0} {1}>='{2}'" : "{0} {1}<='{2}'";
				}
				else
				{
					query = this.OverFlg ? "{0} {1}>'{2}'" : "{0} {1}<'{2}'";
				}
				return string.Format(query, logical ? (this.AndFlg ? "AND" : "OR") : "" , this.Property, rangeDateTime.ToString("yyyy/MM/dd HH:mm:ss")).Trim();
			case WindowSearchPropValueType.eInt:
				//int64 型は、'を付けないで比較する

				long sizeL = 0;
				// For System.Size the value first goes through the file-size string converter, and
				// its numeric result is used if it parses as a long.
				if (string.Compare(Property, "System.Size", true) == 0)
				{
					string size;
					if (Utility.ConvertFileSizeStrToNum(Value, out size))
					{
						long tmpsize;
						if (long.TryParse(size, out tmpsize))
						{
							sizeL = tmpsize;
						}
					}
				}
				// sizeL is still 0 when the property isn't System.Size, when conversion failed, or
				// when it produced 0, and then the raw value must parse as a plain long. For
				// example, "1024" with AND and ">=" gives "AND System.X>=1024".
				if( sizeL == 0 && long.TryParse(Value, out sizeL) == false)
					return string.Empty;

				 query = string.Empty;
				if (this.equal_flg) {
					query  = this.OverFlg ? "{0} {1}>={2}" : "{0} {1}<={2}";
				} else {
					query  = this.OverFlg ? "{0} {1}>{2}" : "{0} {1}<{2}";
				}
				// Integers are written without quotes, unlike dates and the default text case.
				return string.Format(query, logical ? ( this.AndFlg ? "AND" : "OR" ) : "", this.Property, sizeL).Trim();
			case WindowSearchPropValueType.eDouble:
				double dvalue = 0;
				if (double.TryParse(this.Value, out dvalue) == false)
					return string.Empty;

				 query = string.Empty;
				if (this.equal_flg) {
					query  = this.OverFlg ? "{0} {1}>={2}" : "{0} {1}<={2}";
				} else {
					query  = this.OverFlg ? "{0} {1}>{2}" : "{0} {1}<{2}";
				}
				// Invariant culture keeps the decimal separator a period whatever the user's
				// locale.
				return string.Format(query, logical ? ( this.AndFlg ? "AND" : "OR" ) : "", this.Property, dvalue.ToString(System.Globalization.CultureInfo.InvariantCulture)).Trim();

			default:
				//time型、バージョン型、string型
				query = string.Empty;
				if (this.equal_flg) {
					query = this.OverFlg ? "{0} {1}>='{2}'" : "{0} {1}<='{2}'";
				} else {
					query = this.OverFlg ? "{0} {1}>'{2}'" : "{0} {1}<'{2}'";
				}
				// Every remaining value type is compared as a quoted literal built from
				// EscapedValue.
				return string.Format(query, logical ? ( this.AndFlg ? "AND" : "OR" ) : "", this.Property, this.EscapedValue).Trim();
			}

		}

		//自前DBで利用する検索クエリーを取得
		public override string GetOwnSearchQuery(bool logical, ref Dictionary<string, string> props)
		{
			// A property not found among the registered properties produces no condition.
			SystemPropertyItem item = RegisteredProperties.GetProperty(Property);
			if (item == null) {
				return string.Empty;
			}

			// Full-text system properties are all looked up in the shared all-text table; other
			// properties use a table named by their canonical name.
			string card_property = SystemProperty.IsFullTextSystemProperty(item.CanonicalName) ? "Andor.SearchManager.AllText" : item.CanonicalName;
			string propname = "prop" + GetHashCode().ToString();

			string query = string.Empty;
			// For example, OverFlg true with equal_flg false gives ">"; this symbol is used only
			// for non-date properties.
			string logicalsymbol = (this.OverFlg ? ">" : "<") + (this.equal_flg ? "=" : string.Empty);

			if (IsDateType) {
				//日付期間
				DateTime rngStartDate;
				DateTime rngEndDate;
				// The search text is expanded to a start and an end instant, stored as FILETIME
				// strings. The bound depends on the flags: >= start when inclusive-over, >= end
				// when strictly over, < end when inclusive-under, and < start when strictly under.
				// So the SQL operator is only ever >= or <.
				if (GetRangeTimeFromSearchText(Value, out rngStartDate, out rngEndDate)) {
					// The "date1" prefix keeps this parameter distinct from the "prop" parameter
					// name of the same condition.
					var datepropname = "date" + "1" + this.GetHashCode().ToString();

					if (this.OverFlg) {
						if (this.equal_flg) {	//rngStartDate以上
							props[datepropname] = rngStartDate.ToFileTime().ToString();
							datepropname = datepropname.Insert(0, "@");
							query = string.Format("(`{0}`.NORMALIZE >= {1})", card_property, datepropname);
						} else {								//rngEndDate以上
							props[datepropname] = rngEndDate.ToFileTime().ToString();
							datepropname = datepropname.Insert(0, "@");
							query = string.Format("(`{0}`.NORMALIZE >= {1})", card_property, datepropname);
						}
					} else {
						if (this.equal_flg) {	//rngEndDateより小さい（以下）
							props[datepropname] = rngEndDate.ToFileTime().ToString();
							datepropname = datepropname.Insert(0, "@");
							query = string.Format("(`{0}`.NORMALIZE < {1})", card_property, datepropname);
						} else {								//rngStartDateより小さい
							props[datepropname] = rngStartDate.ToFileTime().ToString();
							datepropname = datepropname.Insert(0, "@");
							query = string.Format("(`{0}`.NORMALIZE < {1})", card_property, datepropname);
						}
					}
				} else {
					return string.Empty;
				}
			} else {
				// For System.Size a convertible size string is bound as its numeric form;
				// otherwise, and for every other property, the raw value is bound.
				if (string.Compare(Property, "System.Size", true) == 0)
				{
					string sizeStr;
					if (Utility.ConvertFileSizeStrToNum(Value, out sizeStr))
					{
						props[propname] = sizeStr;
					}
					else
					{
						props[propname] = Value;
					}
				}
				else
				{
					props[propname] = Value;
				}

				// The "@" is added only after the props entry is stored, so dictionary keys carry
				// no prefix while the SQL refers to the parameter with it.
				propname = propname.Insert(0, "@");
				query = string.Format("(`{0}`.NORMALIZE {1} {2})", card_property, logicalsymbol, propname);
			}

			if (NotFlg) {
				query = "NOT " + query;
			}

			// The leading keyword carries its own trailing space, so no Trim is needed here.
			return (logical ? (this.AndFlg ? "AND " : "OR ") : "") + query;
		}

		#endregion
	}

	#region グループ検索条件

	public class GroupCondition : SearchCondition
	{
		#region class members

		public enum eGroupType
		{
			ePropery, eYear, eMonth
		}

		/// <summary>
		/// Grouping is by plain property value, or, for date properties, by year or by month.
		/// </summary>
		public eGroupType GroupType = eGroupType.ePropery;

		#endregion

		public GroupCondition()
		{
		}

		public GroupCondition(string property, PropertyItemFormat format)
			: base(true, false, property, "", format, SearchFilter.eSFilter_Tree)
		{
			// A date property defaults to grouping by year; any other property groups by its
			// value.
			this.GroupType = IsDateType ? eGroupType.eYear : eGroupType.ePropery;
		}

		public GroupCondition(string property, string value, PropertyItemFormat format, GroupCondition.eGroupType grouptype)
			: base(true, false, property, value, format, SearchFilter.eSFilter_Tree)
		{
			this.GroupType = grouptype;
		}

		public override bool Equal(object obj)
		{
			if (base.Equal(obj) == false)
				return false;

			var tmp = obj as GroupCondition;
			if (tmp == null)
				return false;

			if (GroupType != tmp.GroupType)
				return false;

			return true;
		}

		#region 検索条件生成
		/// <summary>
		/// The ordinary overrides contribute nothing. Grouping is requested through the overloads
		/// that take the outer query.
		/// </summary>
		public override string GetWindowsSearchQuery(bool logical)
		{
			return string.Empty;
		}

		public override string GetOwnSearchQuery(bool logical, ref Dictionary<string, string> props)
		{
			return string.Empty;
		}

		//WindowsSearchで利用するクエリーを取得
		public string GetWindowsSearchQuery(string overquery)
		{
			// The already built query is wrapped as "GROUP ON Property OVER (query)".
			return string.Format("GROUP ON {0} OVER ({1})", Property, overquery).Trim();
		}

		//自前DBで利用する検索クエリーを取得
		public string GetOwnSearchQuery(string overquery, ref Dictionary<string, string> leftJoins, ref Dictionary<string, string> props)
		{
			SystemPropertyItem item = RegisteredProperties.GetProperty(Property);
			if (item == null) {
				return string.Empty;
			}

			string card_property = SystemProperty.IsFullTextSystemProperty(item.CanonicalName) ? "Andor.SearchManager.AllText" : item.CanonicalName;
			// The join is stored under its table name, so repeated calls overwrite it rather than
			// adding a duplicate. Every join collected so far is then appended, each non-empty one
			// preceded by a space.
			leftJoins[card_property] = string.Format("LEFT JOIN `{0}` ON MASTER.ID = `{0}`.ID", card_property);

			var joins = string.Empty;
			foreach (var join in leftJoins.Values) {
				joins += string.IsNullOrEmpty(join) ? join : " " + join;
			}

			// This selects the distinct values of the property's table across master rows matching
			// the outer condition.
			return @"SELECT DISTINCT `" + card_property + "`.VALUE FROM MASTER " + joins + " WHERE " + overquery;
		}

		//WindowsSearchで利用するクエリーを取得 日付型用（年、月のみ指定 例：プロパティが年の時 2010 等）
		public string GetWindowsSearchQuery(string overquery, int date)
		{
			// In year mode, date is the year. In month mode, Value holds the year and date the
			// month, so Value "2010" with date 3 spans 2010/03/01 to 2010/04/01 local time.
			switch (GroupType) {
			case eGroupType.ePropery:
				return GetWindowsSearchQuery(overquery);

			case eGroupType.eYear:
				// The window is built in local time and both ends are converted to UTC. For
				// example, date 2010 gives >= 2010/01/01 and < 2011/01/01.
				DateTime year = DateTime.Parse(string.Format("{0}/01/01 00:00:00", date));	//年指定
				DateTime endyear = year.AddYears(1);		//次の年
				year = TimeZone.CurrentTimeZone.ToUniversalTime(year);
				endyear = TimeZone.CurrentTimeZone.ToUniversalTime(endyear);

				// overquery is itself used as a format string with Property as {0}, so it can name
				// the grouped property through that placeholder.
				return string.Format("{0} AND ({1}>='{2}' AND {1}<'{3}')", string.Format(overquery, Property), Property, year.ToString("yyyy/MM/dd HH:mm:ss"), endyear.ToString("yyyy/MM/dd HH:mm:ss")).Trim();

			case eGroupType.eMonth:
				DateTime month = DateTime.Parse(string.Format("{0}/{1:00}/01 00:00:00", Value, date));
				DateTime endMonth = month.AddMonths(1);
				month = TimeZone.CurrentTimeZone.ToUniversalTime(month);
				endMonth = TimeZone.CurrentTimeZone.ToUniversalTime(endMonth);

				return string.Format("{0} AND ({1}>='{2}' AND {1}<'{3}')", string.Format(overquery, Property), Property, month.ToString("yyyy/MM/dd HH:mm:ss"), endMonth.ToString("yyyy/MM/dd HH:mm:ss")).Trim();

			default:
				return string.Empty;
			}
		}

		//自前DBで利用する検索クエリーを取得 日付型用 （年、月のみ指定　例：プロパティが年の時 2010 等）
		public string GetOwnSearchQuery(string overquery, int date, ref Dictionary<string, string> leftjoin, ref Dictionary<string, string> props)
		{
			// Only the year and month modes add a time window; property grouping goes straight to
			// the general overload.
			if (GroupType == eGroupType.eYear || GroupType == eGroupType.eMonth) {
				SystemPropertyItem item = RegisteredProperties.GetProperty(Property);
				if (item == null) {
					return string.Empty;
				}

				var card_property = SystemProperty.IsFullTextSystemProperty(item.CanonicalName) ? "Andor.SearchManager.AllText" : item.CanonicalName;
				leftjoin[card_property] = string.Format("LEFT JOIN `{0}` ON MASTER.ID = `{0}`.ID", card_property);

				DateTime baseTime;
				DateTime endTime;
				if (GroupType == eGroupType.eYear) {
					baseTime = DateTime.Parse(string.Format("{0}/01/01 00:00:00", date));	//年指定
					endTime = baseTime.AddYears(1);		//次の年
				} else {
					baseTime = DateTime.Parse(string.Format("{0}/{1:00}/01 00:00:00", Value, date));
					endTime = baseTime.AddMonths(1);
				}

				// Two parameters, "group1" and "group2" plus the hash code, hold the window start
				// and end as FILETIME strings in local time, not converted to UTC.
				string datepropname1 = "group" + "1" + this.GetHashCode().ToString();
				props[datepropname1] = baseTime.ToFileTime().ToString();
				string datepropname2 = "group" + "2" + this.GetHashCode().ToString();
				props[datepropname2] = endTime.ToFileTime().ToString();
				datepropname1 = datepropname1.Insert(0, "@");
				datepropname2 = datepropname2.Insert(0, "@");
				string query = string.Format("`{0}`.NORMALIZE >={1} AND `{0}`.NORMALIZE < {2}", card_property, datepropname1, datepropname2);
				// NotFlg negates only the time window, which is then ANDed onto the outer query.
				string notquery = NotFlg ? "NOT " + query : query; //notヒットフラグ
				overquery = string.Format("{0} AND {1}", overquery, notquery);
			}

			return GetOwnSearchQuery(overquery, ref leftjoin, ref props);
		}

		#endregion
	}

	#endregion
}
