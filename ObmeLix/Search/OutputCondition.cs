/*
 * Serializable form of a search condition tree for XmlSerializer. A node is either a leaf, whose
 * property name, operator, types and search text become XML attributes, or a logic node, whose
 * children become nested condition elements. The copy constructor clones the whole subtree, and
 * the Children getter hides empty lists so that leaves serialize without child elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using ObmeLix.Search.Common;

namespace ObmeLix.Search
{
	/// <summary>
	/// 出力用の検索条件
	/// </summary>
	public class OutputCondition
	{
		private LogicType type = LogicType.eLeaf;
		private string propname = null;
		private SearchFilter filter = SearchFilter.eNone;
		private string searchtext = null;
		private string propertytype = null;
		private string valuetype = null;
		private List<OutputCondition> children = new List<OutputCondition>();

		public OutputCondition()
		{
		}

		public OutputCondition(OutputCondition data)
		{
			type = data.type;
			propname = data.propname;
			filter = data.filter;
			searchtext = data.searchtext;
			propertytype = data.propertytype;
			valuetype = data.valuetype;
			// Deep copy: each child is cloned through this same constructor, so the new tree
			// shares no nodes and no list with the source.
			children = data.children.Select(item => new OutputCondition(item)).ToList();
		}

		public OutputCondition(LogicType type, string propname, SearchFilter filter, string propType, string valueType, string searchtext)
		{
			this.type = type;
			this.propname = propname;
			this.filter = filter;
			propertytype = propType;
			valuetype = valueType;
			this.searchtext = searchtext;
		}

		public OutputCondition(LogicType type, List<OutputCondition> children)
		{
			this.type = type;
			// The given list is stored as is and is not copied.
			this.children = children;
		}

		[XmlAttribute("type")]
		public LogicType Type
		{
			get { return type; }
			set { type = value; }
		}

		[XmlAttribute("operator")]
		public SearchFilter Filter
		{
			get { return filter; }
			set { filter = value; }
		}

		[XmlAttribute("property")]
		public string PropertyName
		{
			get { return propname; }
			set { propname = value; }
		}

		[XmlAttribute("propertyType")]
		public string PropertyType
		{
			get { return propertytype; }
			set { propertytype = value; }
		}

		[XmlAttribute("valuetype")]
		public string ValueType
		{
			get { return valuetype; }
			set { valuetype = value; }
		}

		[XmlAttribute("value")]
		public string SearchText
		{
			get { return searchtext; }
			set { searchtext = value; }
		}

		/// <summary>子条件が無い場合は出力しない</summary>
		[XmlElement("condition")]
		public List<OutputCondition> Children
		{
			get
			{
				// Returning null for an empty list makes XmlSerializer skip the element, so
				// callers reading Children must handle null.
				if (children == null || children.Count <= 0)
					return null;
				return children;
			}
			set { children = value; }
		}
	}
}
