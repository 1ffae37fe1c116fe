/*
 * Groups of search properties, listed as file, office, eCsMgr and folder kinds.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace ObmeLix.Search.Common
{
    public enum ePropertyType
    {
        eFile,
        eOffice,
        eCsMgr,
        eFolder
    }
}
