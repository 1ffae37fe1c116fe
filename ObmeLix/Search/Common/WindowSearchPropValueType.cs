/*
 * Kinds of value a search property holds: text, integer, boolean, floating-point or date-time.
 */
namespace ObmeLix.Search.Common
{
    using System.Data.Sql;
    using System.Data.SqlClient;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    public enum WindowSearchPropValueType
    {
        eString,
        eInt,
        eBool,
        eDouble,
        eDateTime
    }
}
