/*
 * Defines the XML-serializable data behind a saved search. ConditionsData is the editable form: a
 * name, the folders to search, a list of ConditionItem conditions and a saved flag, built from the
 * UI's condition and folder rows and compared with EqualConditions. PersistedQuery is the root of
 * the file, written as persistedQuery. It holds a Query with its conditions and Scope of folders,
 * the view settings, a file type, and the DataConditions from which MSFileData reads the
 * ConditionsData back. When read, ScopePath and ConditionItem rebuild their non-serialized parts,
 * the folder path and the property object, from serialized strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ObmeLix.Common;
using ObmeLix.Search.Common;
using ObmeLix.UI.Search;

namespace ObmeLix.Search.Data
{
    [Serializable]
    public class ConditionsData
    {
        [XmlElement(Type = typeof(string), ElementName = "Name")]
        public string Name = string.Empty;

        [XmlArray(ElementName = "PathList")]
        [XmlArrayItem(Type = typeof(IncludePathItem), ElementName = "PathList")]
        public List<IncludePathItem> PathList = new List<IncludePathItem>();

        [XmlArray(ElementName = "Conditons")]
        [XmlArrayItem(Type = typeof(ConditionItem), ElementName = "Conditon")]
        public List<ConditionItem> ItemList = new List<ConditionItem>();

        /// <summary>
        /// 保存済みかどうか
        /// </summary>
        [XmlElement(Type = typeof(bool), ElementName = "IsSaved")]
        public bool IsSaved = false;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while reading.
        /// </summary>
        public ConditionsData()
        {
        }

        /// <summary>
        /// Copies UI rows into serializable items, keeping their current order, which
        /// EqualConditions relies on. Each folder row keeps its path and validity, with SubFolder
        /// left at its default of true. Each condition row becomes a ConditionItem through the
        /// UI-row constructor.
        /// </summary>
        public ConditionsData(string filename, List<UIConditionItem> list, List<UIIncludeFolderItem> pathlist, bool Saved)
        {
            this.Name = filename;
            this.PathList = pathlist.Select(i => new IncludePathItem(i.FolderPath, i.IsValid)).ToList();
            foreach (var data in list)
            {
                this.ItemList.Add(new ConditionItem(data));
            }

            this.IsSaved = Saved;
        }
        /// <summary>
        /// Compares the folders and conditions of two searches position by position, so the same
        /// items in a different order count as different. For example, [C:\A, C:\B] equals [c:\a,
        /// C:\B] but not [C:\B, C:\A]. Folders match on Dir alone, ignoring case, SubFolder and
        /// IsValid, while conditions match through ConditionItem.Equal. Name and IsSaved are not
        /// compared, and data must not be null.
        /// </summary>
        public bool EqualConditions(ConditionsData data)
        {
            if (this.PathList.Count != data.PathList.Count)
                return false;

            for (var i = 0; i < data.PathList.Count; i++)
            {
                if (string.Compare(this.PathList[i].Dir, data.PathList[i].Dir, true) != 0)
                    return false;
            }

            //評価項目の数が違ったら
            if (this.ItemList.Count != data.ItemList.Count)
                return false;
            for (var i = 0; i < this.ItemList.Count; i++)
            {
                var c1 = this.ItemList[i];
                var c2 = data.ItemList[i];

                if (!c1.Equal(c2))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Only folders marked valid enter the search scope, each as a recursive ScopePath, because
        /// SubFolder is not carried over. For example, rows C:\A (valid) and C:\B (invalid) give
        /// one ScopePath, for C:\A.
        /// </summary>
        public List<ScopePath> GetScopePathList()
        {
            var retval = new List<ScopePath>();

            foreach (var path in this.PathList)
            {
                if(path.IsValid)
                    retval.Add(new ScopePath(path.Dir));

            }

            return retval;
        }
    }

    [Serializable]
    public class IncludePathItem
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IncludePathItem(string dir, bool isValid)
        {
            this.Dir = dir;
            this.IsValid = isValid;
        }

        /// <summary>
        /// 対象フォルダ
        /// </summary>
        [XmlElement(ElementName = "Includepath")]
        public string Dir = string.Empty;

        /// <summary>
        /// サブフォルダを含める
        /// </summary>
        [XmlElement(ElementName = "SubFolder")]
        public bool SubFolder = true;

        /// <summary>
        /// このディレクトリは有効か
        /// </summary>
        [XmlElement(ElementName = "IsValid")]
        public bool IsValid = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public IncludePathItem()
        {
        }
    }

    [Serializable]
    public class ConditionItem
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConditionItem()
        {
        }

        /// <summary>
        /// prop must not be null, because its CanonicalName is read. SearchText is stored exactly
        /// as given, without trimming.
        /// </summary>
        public ConditionItem(bool notflg, LogicType type,SystemPropertyItem prop , SearchFilter filter, string text)
        {
            this.logictype = type;

            this.Property = prop;
            this.name = prop.CanonicalName;
            this.filter = filter;
            this.SearchText = text;

            this.notflg = notflg;
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConditionItem(UIConditionItem item)
        {
            // No property may be selected, in which case the canonical name is left null.
            // SearchText is trimmed, so " abc " is stored as "abc", and item.SearchText must not
            // be null.
            this.logictype = item.LogicType;
            this.filter = item.Filter;
            this.Property = item.SelectProperty;
            this.name = this.Property?.CanonicalName;

            this.SearchText = item.SearchText.Trim();
            this.EnumObject = item.EnumItem;
            this.IsValid = item.IsValid;
        }

        /// <summary>
        /// Two conditions are equal when logic type, negation, filter, validity and enum value
        /// match, and the property name and search text match ignoring case. Reading EnumObject
        /// here may resolve and cache the enum value on either item.
        /// </summary>
        public bool Equal(ConditionItem item)
        {
            if (logictype != item.logictype)
                return false;
            if (notflg != item.notflg)
                return false;
            if (this.filter != item.filter)
                return false;
            if (string.Compare(this.PropCanonicalName, item.PropCanonicalName, true) != 0)
                return false;
            if (string.Compare(this.SearchText, item.SearchText, true) != 0)
                return false;
            if (this.IsValid != item.IsValid)
                return false;
            if (!object.Equals(this.EnumObject, item.EnumObject))
                return false;

            return true;
        }

        /// <summary>
        /// 論理演算子
        /// </summary>
        [XmlElement(Type = typeof(LogicType), ElementName = "LogicType")]
        public LogicType logictype = LogicType.eAnd;

        /// <summary>
        /// 否定するかどうか
        /// </summary>
        [XmlElement(ElementName = "NotFlg")]
        public bool notflg = false;

        /// <summary>
        /// フィルター種類
        /// </summary>
        [XmlElement(Type = typeof(SearchFilter), ElementName = "SearchFilter")]
        public SearchFilter filter = SearchFilter.eAllText;

        /// <summary>
        /// プロパティ名
        /// </summary>
        [XmlElement(ElementName = "PropertyCanonicalName")]
        public string PropCanonicalName {
            get
            {
                return name;
            }
            set
            {
                // Setting the name also looks up the property object. This is how Property, which
                // is kept out of the XML, is restored when a saved condition is read back.
                name = value;
                prop = SystemProperty.GetProperty(name);
            }
        }

        /// <summary>
        /// 列挙データ
        /// </summary>
        [XmlIgnore]
        public object EnumObject
        {
            //returnの値がNULLだと変換の際のTextboxに何も表示されない
            get
            {
                // Conditions using the tree filter never carry an enum value.
                if (this.filter == SearchFilter.eSFilter_Tree) return null;
                // A value set directly or found by an earlier read is returned without another
                // lookup.
                if (this.enumObject != null) return this.enumObject;
                // Without a property that has an enum list, there is nothing to map the search
                // text to.
                if (this.prop == null || this.prop.PropEnumType == PropertyEnumType.eNone || this.prop.EnumObjectlist == null) return null;

                IEnumerator<KeyValuePair<string, object>> enumerator = this.prop.EnumObjectlist.GetEnumerator();

                // Takes the first entry whose key equals SearchText exactly, case included, and
                // caches its value; for example, SearchText "High" picks the value under "High"
                // but not under "high". With no match, null is returned and the lookup runs again
                // on the next read.
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, object> currentValuePair = enumerator.Current;

                    if (currentValuePair.Key == this.SearchText)
                    {
                        this.enumObject = currentValuePair.Value;
                        break;
                    }
                }

                return this.enumObject;
            }
            set
            {
                this.enumObject = value;
            }
        }
        object enumObject = null;

        /// <summary>
        /// プロパティ
        /// </summary>
        [XmlIgnore]
        public SystemPropertyItem Property
        {
            get
            {
                return prop;
            }
            set
            {
                // Setting Property does not update the canonical name; the constructors set name
                // themselves.
                prop = value;
            }
        }
        SystemPropertyItem prop = null;
        string name = string.Empty;

        /// <summary>
        /// テキストデータ
        /// </summary>
        [XmlElement(ElementName = "SearchText")]
        public string SearchText = string.Empty;

        /// <summary>
        /// このアイテムは効かを
        /// </summary>
        [XmlElement(ElementName = "IsValid")]
        public bool IsValid = true;
    }

    /// <summary>
    /// Wraps the PersistedQuery of an MS file and reads back the search conditions stored in it.
    /// </summary>
    public class MSFileData
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MSFileData()
        {
            this.persistquery = new PersistedQuery();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="query"></param>
        public MSFileData(PersistedQuery query)
        {
            this.persistquery = query;
        }

        /// <summary>
        /// Returns null when no query or no stored condition data is loaded.
        /// </summary>
        public ConditionsData GetConditionsData()
        {
            if (this.persistquery == null || this.persistquery.ConditionData == null)
                return null;

            return this.persistquery.ConditionData.UIData;
        }

        /// <summary>
        /// Returns a new empty list when data is missing. Otherwise it returns the stored list
        /// itself, so changes to it alter the loaded query.
        /// </summary>
        public List<ConditionItem> GetConditionItems()
        {
            var retval = this.GetConditionsData();
            if (retval == null || retval.ItemList == null)
                return new List<ConditionItem>();

            return retval.ItemList;
        }

        /// <summary>
        /// Follows the same rule as GetConditionItems: an empty new list when data is missing,
        /// otherwise the stored folder list itself.
        /// </summary>
        public List<IncludePathItem> GetIncludePathItemList()
        {
            var retval = this.GetConditionsData();
            if (retval == null || retval.PathList == null)
                return new List<IncludePathItem>();

            return retval.PathList;
        }

        /// <summary>
        /// Msファイルのクエリ情報
        /// </summary>
        public PersistedQuery persistquery = null;
    }

    /// <summary>
    /// The parameterless constructor, used when reading, starts with an empty Query and the default
    /// view, file type and version. The other constructor stores the given parts as they are.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("persistedQuery")]
    public class PersistedQuery
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PersistedQuery()
        {
            this.query = new Query();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="query"></param>
        public PersistedQuery(Query query, MSFileType type, DataConditions data)
        {
            this.query = query;
            this.filetype = type;
            this.ConditionData = data;
        }

        /// <summary>
        /// クエリー問い合わせ情報
        /// </summary>
        [System.Xml.Serialization.XmlElement("query")]
        public Query query { get; set; }

        [System.Xml.Serialization.XmlElement("viewInfo")]
        public Viewinfo viewinfo = new Viewinfo();

        [System.Xml.Serialization.XmlAttribute("version")]
        public string Version = "1.0";

        [System.Xml.Serialization.XmlElement("msfiletype")]
        public MSFileType filetype = MSFileType.eMSFile;

        [System.Xml.Serialization.XmlElement("ConditionData")]
        public DataConditions ConditionData
        {
            get
            {
                if (this.datacondition == null)
                    return null;

                return this.datacondition;
            }
            set
            {
                this.datacondition = value;
            }
        }

        DataConditions datacondition = null;

    }
    [Serializable]
    public class Viewinfo
    {
        /// <summary>
        /// Default sort order: search rank descending, then item date descending, then display name
        /// ascending.
        /// </summary>
        public Viewinfo()
        {
            sorts.Add(new SortItem("System.Search.Rank", true));
            sorts.Add(new SortItem("System.ItemDate", true));
            sorts.Add(new SortItem("System.ItemNameDisplay", false));
        }

        [System.Xml.Serialization.XmlAttribute("viewMode")]
        public string ViewMode = "details";

        [System.Xml.Serialization.XmlAttribute("iconSize")]
        public int IconSize = 16;

        [System.Xml.Serialization.XmlArray("visibleColums")]
        public List<ViewColum> colums = new List<ViewColum>();

        [System.Xml.Serialization.XmlArray("sortList")]
        public List<SortItem> sorts = new List<SortItem>();
    }
    [Serializable]
    public class SortItem
    {
        public SortItem()
        {
        }
        /// <summary>
        /// The flag becomes the direction attribute text: true gives "descending" and false gives
        /// "ascending".
        /// </summary>
        public SortItem(string propertyname, bool descending)
        {
            this.ViewFiled = propertyname;
            if (descending)
                this.Direction = "descending";
            else
                this.Direction = "ascending";
        }

        [System.Xml.Serialization.XmlAttribute("viewField")]
        public string ViewFiled { get; set; }

        [System.Xml.Serialization.XmlAttribute("direction")]
        public string Direction { get; set; }
    }
    [Serializable]
    public class ViewColum
    {

        [System.Xml.Serialization.XmlAttribute("viewFiled")]
        public string VeiwFiled { get; set; }


        public ViewColum()
        {
        }
        public ViewColum(string propertyname)
        {
            this.VeiwFiled = propertyname;
        }
    }

    [Serializable]
    public class Query
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Query()
        {
            // Both constructors start the kind list with one KindItem named item.
            this.KindList.Add(new KindItem());
            this.Scope = new Scope();
            this.Conditions = new List<OutputCondition>();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="dir"></param>
        public Query(List<OutputCondition> conditions, List<ScopePath> dir)
        {
            this.KindList.Add(new KindItem());
            // The given lists are stored by reference, not copied.
            this.Scope = new Scope(dir);
            this.Conditions = conditions;
        }

        /// <summary>
        /// 条件 
        /// </summary>
        [System.Xml.Serialization.XmlArray("conditions")]
        [System.Xml.Serialization.XmlArrayItem("condition")]
        public List<OutputCondition> Conditions { get; set; }

        /// <summary>
        /// 範囲
        /// </summary>
        [System.Xml.Serialization.XmlElement("scope")]
        public Scope Scope { get; set; }

        /// <summary>
        /// Kindの設定
        /// </summary>
        [System.Xml.Serialization.XmlArray("kindList")]
        [System.Xml.Serialization.XmlArrayItem("kind")]
        public List<KindItem> KindList = new List<KindItem>();
    }
    [Serializable]
    public class KindItem
    {
        public KindItem()
        {
            this.Name = "item";
        }

        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }
    }

    [Serializable]
    public class Scope
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Scope()
        {
            this.Dirs = new List<ScopePath>();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dirs"></param>
        public Scope(List<ScopePath> dirs)
        {
            this.Dirs = dirs;
        }

        /// <summary>
        /// With no wrapping array element, each folder is written as its own include element under
        /// scope.
        /// </summary>
        [System.Xml.Serialization.XmlElement("include")]
        public List<ScopePath> Dirs { get; set; }
    }

    [Serializable]
    public class ScopePath
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ScopePath()
        {
        }

        public ScopePath(string path)
        {
            this.Path = path;
        }

        public ScopePath(string path, bool nonRecursive)
        {
            this.Path = path;
            this.NonRecursive = nonRecursive;
        }

        /// <summary>
        /// The folder path itself is not written; MSFolderPath carries it in converted form.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore] 
        public string Path = string.Empty;

        /// <summary>
        /// サブフォルダも含めて
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("nonRecursive")]
        public bool NonRecursive = false;

        [System.Xml.Serialization.XmlAttribute("path")]
        public string MSFolderPath
        {
            get
            {
                // The path is converted through PathIO on each write, so Path keeps the plain
                // folder path.
                return PathIO.ConvertFromDirToMSFileScopePath(this.Path);
            }
            set
            {
                //フォルダパスに変換して
                if (!PathIO.ConvertFromMSFileScopePathToDir(value, out var path))
                {
                    // A value that cannot be converted leaves Path empty.
                    path = string.Empty;
                }

                this.Path = path;
            }
        }
    }
}
