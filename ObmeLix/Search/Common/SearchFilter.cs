/*
 * Comparison operators for search conditions, each tied by XmlEnum to the text token that XML
 * serialization writes and reads in place of the member name.
 */
namespace ObmeLix.Search.Common
{
    using System.Xml.Serialization;

    public enum SearchFilter
    {
        [XmlEnum("alltext")]
        eAllText,
        [XmlEnum("notalltext")]
        eNotAllText,
        [XmlEnum("eq")]
        eSFilter_Equal,
        [XmlEnum("neq")]
        eSFilter_NotEqual,
        [XmlEnum("contains")]
        eSFilter_Contain,
        /// <summary>
        /// Several tokens contain spaces, so the serialized value must match exactly, spaces
        /// included.
        /// </summary>
        [XmlEnum("does not contain")]
        eSFilter_NotContaion,
        [XmlEnum("starts with")]
        eSFilter_Start,
        [XmlEnum("ends with")]
        eSFilter_End,
        [XmlEnum("lte")]
        eSFilter_LessEqual,
        [XmlEnum("gte")]
        eSFilter_GreaterEqual,

        [XmlEnum("tree")]
        eSFilter_Tree,

        /// <summary>
        /// eNone serializes as an empty value, and an empty value deserializes back to eNone.
        /// </summary>
        [XmlEnum("")]
        eNone,
        [XmlEnum("gt")]
        eSFilter_Greater,
        [XmlEnum("lt")]
        eSFilter_Less,
        [XmlEnum("imp")]
        eSFilter_Imp,
        [XmlEnum("wordmatch")]
        eSFilter_WordMatch
    }
}
