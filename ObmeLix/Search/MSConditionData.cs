/*
 * Models a search condition tree and turns it into output form. MSConditionData holds a logic type
 * and a child list. The And and Or subclasses build their OutputCondition by calling
 * GetOutputCondition on each child and wrapping the results under their own LogicType, so the
 * output tree has the same shape as the condition tree. DataConditions pairs UI-side
 * ConditionsData with a root condition. It maps a single ConditionItem to a leaf condition class,
 * chosen by the property's enum type and the runtime type of the item's value; each such class
 * derives from MSConditionData and supplies its own GetOutputCondition.
 */
using System.Collections.Generic;

using ObmeLix.Search.Common;
using ObmeLix.Search.Data;

namespace ObmeLix.Search
{
	public class DataConditions
	{
		private MSConditionData condition = null;
		public ConditionsData UIData = new ConditionsData();
		public bool IsNothingResult = false;

		public DataConditions()
		{
		}

		public DataConditions(ConditionsData data, MSConditionData msData)
		{
			UIData = data;
			condition = msData;
		}

		/// <summary>
		/// Returns null when the item has no property or no enum value, or when no case matches.
		/// For eDefalutType the branch is picked by the exact runtime type of the value. A boxed
		/// int goes to IntEnumConditionData, while a long or a float falls through to null, because
		/// GetType() is compared with == and not by assignability.
		/// </summary>
		private MSConditionData CreateEnumConditionData(ConditionItem item)
		{
			ObmeLix.Common.SystemPropertyItem property = item.Property;
			object value = item.EnumObject;
			if (property == null || value == null)
				return null;

			switch (item.Property.PropEnumType)
			{
				case ObmeLix.Common.PropertyEnumType.eDateType:
					return new DateEnumConditionData(item.Property, item.filter, (ObmeLix.Common.EnumDateItem)value);
				case ObmeLix.Common.PropertyEnumType.eRangeType:
					// The (int) cast unboxes, so for eRangeType the value must be a boxed int; any
					// other boxed type throws InvalidCastException.
					return new RangeConditionData(item.Property, item.filter, (int)value, false);
				case ObmeLix.Common.PropertyEnumType.eDefalutType:
					if (value.GetType() == typeof(bool))
					{
						return new BoolEnumConditionData(item.Property, item.filter, (bool)value, false);
					}
					if (value.GetType() == typeof(int))
					{
						return new IntEnumConditionData(item.Property, item.filter, (int)value, false);
					}
					if (value.GetType() == typeof(double))
					{
						return new DoubleEnumConditionData(item.Property, item.filter, (double)value, false);
					}
					if (value.GetType() == typeof(string))
					{
						string text = value as string;
						// Only a non-empty string produces an EnumConditionData. A null or empty
						// string, like any other value type, ends in null.
						if (!string.IsNullOrEmpty(text))
						{
							return new EnumConditionData(item.Property, item.filter, text);
						}
					}
					break;
			}
			return null;
		}
	}

	public abstract class MSConditionData
	{
		/// <summary>
		/// Set by the constructors. The subclasses shown here return a fixed Type instead of
		/// reading this field.
		/// </summary>
		protected LogicType type;

		public abstract MSConditionClassType ConditionType { get; }

		public abstract LogicType Type { get; }

		public abstract List<MSConditionData> Children { get; set; }

		public abstract OutputCondition GetOutputCondition();

		protected List<MSConditionData> children = null;

		public MSConditionData()
		{
		}

		/// <summary>
		/// Copies only the reference to the source's child list, so both instances share one list
		/// and a change through either is seen by both.
		/// </summary>
		public MSConditionData(MSConditionData data)
		{
			children = data.children;
			type = data.type;
		}

		/// <summary>
		/// Starts with an empty, non-null child list. The parameterless And and Or constructors use
		/// this, so their GetOutputCondition can iterate right away.
		/// </summary>
		public MSConditionData(LogicType type)
		{
			this.type = type;
			children = new List<MSConditionData>();
		}

		public MSConditionData(LogicType type, List<MSConditionData> children)
		{
			this.type = type;
			this.children = children;
		}
	}

	public class AndConditionData : MSConditionData
	{
		public AndConditionData() : base(LogicType.eAnd)
		{
		}

		public AndConditionData(List<MSConditionData> children) : base(LogicType.eAnd, children)
		{
			Children = children;
		}

		public override List<MSConditionData> Children
		{
			get { return children; }
			set { children = value; }
		}

		public override MSConditionClassType ConditionType
		{
			get { return MSConditionClassType.eAndCondition; }
		}

		public override LogicType Type
		{
			get { return LogicType.eAnd; }
		}

		/// <summary>
		/// Recurses depth-first: each child yields its own OutputCondition subtree, in child-list
		/// order, and the results become the children of one eAnd node. An empty child list gives
		/// an eAnd node with no children.
		/// </summary>
		public override OutputCondition GetOutputCondition()
		{
			List<OutputCondition> conditions = new List<OutputCondition>();
			foreach (MSConditionData child in children)
			{
				conditions.Add(child.GetOutputCondition());
			}
			return new OutputCondition(Type, conditions);
		}
	}

	public class OrConditionData : MSConditionData
	{
		public OrConditionData() : base(LogicType.eOr)
		{
		}

		public OrConditionData(List<MSConditionData> children) : base(LogicType.eOr, children)
		{
		}

		public override List<MSConditionData> Children
		{
			get { return children; }
			set { children = value; }
		}

		public override MSConditionClassType ConditionType
		{
			get { return MSConditionClassType.eOrCondition; }
		}

		public override LogicType Type
		{
			get { return LogicType.eOr; }
		}

		/// <summary>
		/// Same recursion as the And version, but the resulting node carries eOr.
		/// </summary>
		public override OutputCondition GetOutputCondition()
		{
			List<OutputCondition> conditions = new List<OutputCondition>();
			foreach (MSConditionData child in children)
			{
				conditions.Add(child.GetOutputCondition());
			}
			return new OutputCondition(Type, conditions);
		}
	}
}
