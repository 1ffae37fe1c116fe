/*
 * Leaf nodes of a saved-search condition tree that compare one property with one typed value. The
 * base class keeps the property, the filter, the value as text and a StructuredQueryType name.
 * Each subclass only converts its value into that text and picks the type name. GetOutputCondition
 * passes these on to the engines' GetConditions.
 */
using System.Collections.Generic;

using ObmeLix.Common;
using ObmeLix.Search.Common;

namespace ObmeLix.Search
{
	/// <summary>
	/// A leaf of the condition tree: one property compared with one list value. The value is kept
	/// as the text a saved search (.search-ms) writes.
	/// </summary>
	public class DateEnumConditionData : MSConditionData
	{
		/// <summary>
		/// The fields are set only by the constructor and read by GetOutputCondition.
		/// </summary>
		protected SystemPropertyItem property = null;
		protected SearchFilter filter = SearchFilter.eNone;
		protected string text = null;
		protected string valuetype = null;

		protected DateEnumConditionData(SystemPropertyItem property, SearchFilter filter, string text, string valuetype) : base(LogicType.eLeaf)
		{
			this.property = property;
			this.filter = filter;
			this.text = text;
			this.valuetype = valuetype;
		}

		public DateEnumConditionData(SystemPropertyItem property, SearchFilter filter, EnumDateItem item)
			: this(property, filter, EnumDateItemEx.GetDateMSFormatString(item), "System.StructuredQueryType.DateTime")
		{
		}

		public override List<MSConditionData> Children
		{
			// Children returns the list held by the base class.
			get { return children; }
			set { children = value; }
		}

		public override MSConditionClassType ConditionType
		{
			get { return MSConditionClassType.eLeafCondition; }
		}

		public override LogicType Type
		{
			get { return LogicType.eLeaf; }
		}

		public override OutputCondition GetOutputCondition()
		{
			// property must not be null, because its CanonicalName is read here.
			return new OutputCondition(Type, property.CanonicalName, filter, null, valuetype, text);
		}
	}

	public class RangeConditionData : DateEnumConditionData
	{
		public RangeConditionData(SystemPropertyItem property, SearchFilter filter, int range, bool flag)
			: base(property, filter, range.ToString(), "System.StructuredQueryType.Integer")
		{
		}
	}

	public class BoolEnumConditionData : DateEnumConditionData
	{
		public BoolEnumConditionData(SystemPropertyItem property, SearchFilter filter, bool value, bool flag)
			: base(property, filter, value ? "true" : "false", "System.StructuredQueryType.Boolean")
		{
		}
	}

	public class IntEnumConditionData : DateEnumConditionData
	{
		public IntEnumConditionData(SystemPropertyItem property, SearchFilter filter, int value, bool flag)
			: base(property, filter, value.ToString(), "System.StructuredQueryType.Integer")
		{
		}
	}

	public class DoubleEnumConditionData : DateEnumConditionData
	{
		public DoubleEnumConditionData(SystemPropertyItem property, SearchFilter filter, double value, bool flag)
			: base(property, filter, value.ToString(System.Globalization.CultureInfo.InvariantCulture), "System.StructuredQueryType.FloatingPoint")
		{
		}
	}

	public class EnumConditionData : DateEnumConditionData
	{
		public EnumConditionData(SystemPropertyItem property, SearchFilter filter, string text)
			: base(property, filter, text, "System.StructuredQueryType.String")
		{
		}
	}
}
