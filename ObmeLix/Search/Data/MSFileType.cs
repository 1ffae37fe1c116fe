/*
 * Kinds of search data, whose XML form uses the XmlEnum names MSFile, SearchTree and SaveTree.
 */
using System.Xml.Serialization;
using System.Xml.Schema;

namespace ObmeLix.Search.Data
{
    public enum MSFileType
    {
        [XmlEnum("MSFile")]
        eMSFile,
        [XmlEnum("SearchTree")]
        sSearchTree,
        [XmlEnum("SaveTree")]
        eSaveTree
    }
}
