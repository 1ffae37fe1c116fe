/*
 * Base for a single search condition, holding the connective flag, the negation flag, the
 * property, the value, the display format and the filter. Each subclass turns these into a Windows
 * Search SQL fragment, or into an own-index SQL fragment whose values go into a parameter
 * dictionary. The shared helpers serve those subclasses. EscapedValue quotes the value for Windows
 * Search literals, GetPropertyTypeForWindowsSearch picks a value type from the property's
 * registered VARTYPE or else from the format, and GetRangeTimeFromSearchText turns date text into
 * a half-open period. RegisteredProperties resolves a name in the property system first and in the
 * own index second.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ObmeLix.Common;

namespace ObmeLix.Search.Common
{
	//検索条件
	public abstract class SearchCondition
	{
		/// <summary>
		/// AndFlg picks the AND or OR that a subclass writes before its fragment when the fragment
		/// is joined to earlier ones.
		/// </summary>
		public bool AndFlg { get; set; } = true;	//AND : true, OR : false
		public bool NotFlg { get; set; } = false;
		public string Property { get; set; } = string.Empty;
		public string Value { get; set; } = string.Empty;
		public PropertyItemFormat Format { get; set; } = PropertyItemFormat.eText;
		public SearchFilter Filter { get; set; } = SearchFilter.eNone;

		protected SearchCondition()
		{
		}

		protected SearchCondition(bool andflg, bool notflg, string property, string value, PropertyItemFormat format, SearchFilter filter)
		{
			this.AndFlg = andflg;
			this.NotFlg = notflg;
			this.Property = property;
			this.Value = value;
			this.Format = format;
			this.Filter = filter;
		}

		//WindowsSearchのSQL文字列リテラル用にエスケープした値
		public string EscapedValue
		{
			// A null Value gives an empty string, and a quote is doubled, so O'Neil becomes
			// O''Neil and stays inside the SQL literal.
			get { return (this.Value ?? string.Empty).Replace("'", "''"); }
		}

		public bool IsDateType
		{
			get { return this.Format == PropertyItemFormat.eCalender; }
		}

		public virtual MSResultType MsResultType
		{
			get { return MSResultType.eNormal; }
		}

		//比較関数
		public virtual bool Equal(object obj)
		{
			var tmp = obj as SearchCondition;
			// Conditions of different subclasses are never equal, even when every field matches.
			if (tmp == null || tmp.GetType() != GetType())
				return false;

			// Property is compared ignoring case and Value with case, while Format takes no part
			// in equality.
			return AndFlg == tmp.AndFlg && NotFlg == tmp.NotFlg && Filter == tmp.Filter
				&& string.Compare(Property, tmp.Property, true) == 0 && string.Compare(Value, tmp.Value) == 0;
		}

		//WindowsSearchで利用するクエリーを取得
		public abstract string GetWindowsSearchQuery(bool logical);

		//自前DBで利用する検索クエリーを取得
		public abstract string GetOwnSearchQuery(bool logical, ref Dictionary<string, string> props);

		//プロパティの型（WindowsSearch用）
		protected bool GetPropertyTypeForWindowsSearch(out WindowSearchPropValueType type)
		{
			// eString is the result for an empty property and for registered types not listed
			// below, such as string VARTYPEs.
			type = WindowSearchPropValueType.eString;
			if (string.IsNullOrEmpty(this.Property))
				return false;

			VarEnum vtype;
			if (SystemProperty.TypeProperties.TryGetValue(this.Property, out vtype)) {
				switch (vtype) {
				case VarEnum.VT_FILETIME:
				case VarEnum.VT_DATE:
					type = WindowSearchPropValueType.eDateTime;
					break;
				case VarEnum.VT_I1:
				case VarEnum.VT_I2:
				case VarEnum.VT_I4:
				case VarEnum.VT_I8:
				case VarEnum.VT_UI1:
				case VarEnum.VT_UI2:
				case VarEnum.VT_UI4:
				case VarEnum.VT_UI8:
				case VarEnum.VT_INT:
				case VarEnum.VT_UINT:
					type = WindowSearchPropValueType.eInt;
					break;
				case VarEnum.VT_BOOL:
					type = WindowSearchPropValueType.eBool;
					break;
				case VarEnum.VT_R4:
				case VarEnum.VT_R8:
					type = WindowSearchPropValueType.eDouble;
					break;
				}
				// A registered VARTYPE wins over the display format, even when it falls through to
				// eString; false is returned only for an empty property.
				return true;
			}

			// 型が登録されていなければ表示形式から
			switch (this.Format) {
			case PropertyItemFormat.eCalender:
				type = WindowSearchPropValueType.eDateTime;
				break;
			case PropertyItemFormat.eNumValue:
				type = WindowSearchPropValueType.eInt;
				break;
			case PropertyItemFormat.eBoolean:
				type = WindowSearchPropValueType.eBool;
				break;
			}
			return true;
		}

		/// <summary>
		/// The period a date text names, as [start, end): "2010" is the year, "2010/3" the month,
		/// "2010/3/5" the day, and a time narrows it to the hour, minute or second. The relative
		/// names (今日, 先月 …) give their periods too.
		/// </summary>
		protected bool GetRangeTimeFromSearchText(string text, out DateTime start, out DateTime end)
		{
			// The outputs stay default(DateTime) whenever false is returned.
			start = end = default(DateTime);
			// The index of the matching display name is cast to EnumDateItem, so DisplayList must
			// stay in the enum's order.
			for (int i = 0; i < EnumDateItemEx.DisplayList.Length; ++i) {
				if (string.Compare(EnumDateItemEx.DisplayList[i], text, true) == 0)
					return EnumDateItemEx.GetDateTimeRangeValue((EnumDateItem)i, out start, out end);
			}

			int year, month, day, hour, minute, second;
			// As the code below reads the results, a missing month or day comes back as 0 and a
			// missing hour, minute or second comes back as -1.
			if (Utility.GetDateValue(text, out year, out month, out day, out hour, out minute, out second) == false)
				return false;

			// For example, "2010/3" gives month 3, day 0 and hour -1, so start is 2010-03-01
			// 00:00:00.
			start = new DateTime(year, month == 0 ? 1 : month, day == 0 ? 1 : day, hour == -1 ? 0 : hour, minute == -1 ? 0 : minute, second == -1 ? 0 : second);
			// The first missing part sets the width of the period: "2010/3" adds a month, ending
			// at 2010-04-01, and "2010/3/5 10" adds an hour, giving 10:00 to 11:00.
			if (month == 0) end = start.AddYears(1);
			else if (day == 0) end = start.AddMonths(1);
			else if (hour == -1) end = start.AddDays(1);
			else if (minute == -1) end = start.AddHours(1);
			else if (second == -1) end = start.AddMinutes(1);
			else end = start.AddSeconds(1);
			return true;
		}

		/// <summary>
		/// The properties a condition can search: those of the property system, and those the own
		/// index holds a table for.
		/// </summary>
		protected static class RegisteredProperties
		{
			public static SystemPropertyItem GetProperty(string name)
			{
				var item = SystemProperty.GetProperty(name);
				// A hit in the property system is returned directly, and an empty name returns
				// that lookup's result without opening the database.
				if (item != null || string.IsNullOrEmpty(name))
					return item;

				using (var db = new Core.Database.Search()) {
					// A name known only as an index table gets an item built from the name alone
					// with VT_EMPTY; an unknown name gives null.
					return db.ExistIndexProperty(name) ? new SystemPropertyItem(name, name, VarEnum.VT_EMPTY, false) : null;
				}
			}
		}
	}
}
