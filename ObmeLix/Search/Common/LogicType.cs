namespace ObmeLix.Search.Common
{
    using System.Xml.Serialization;

    /// <summary>
    /// Saved searches (.search-ms) store the XmlEnum strings as the condition type.
    /// </summary>
    public enum LogicType
    {
        [XmlEnum("leafCondition")]
        eLeaf,
        [XmlEnum("andCondition")]
        eAnd,
        [XmlEnum("orCondition")]
        eOr
    }
}
