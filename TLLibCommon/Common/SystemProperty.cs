/*
 * Builds, on first use, a cache of property descriptions read from the Windows property system and
 * turns each one into a SystemPropertyItem. The static constructor calls
 * AllSystemProperties_Initialize, which enumerates the descriptions and records every name's type
 * in TypeProperties. It sends the four generic full-text names to fullTextProperties and filters
 * the remaining properties by index, type and view flags into visibleProperties. For enumerated
 * properties, GetEnumPropertyList supplies the choices, converting native values through
 * ValueItemFromPropVariant. GetProperty searches the visible entries, then the full-text entries,
 * then two fixed entries. EnumDateItemEx supplies the relative-date choices and turns them into
 * dates, ranges and strings.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ObmeLix.Wrapper;

namespace ObmeLix.Common
{

    public static class SystemProperty
    {
        /// <summary>
        /// Holds the value type of every canonical name seen during enumeration, including names
        /// that are later filtered out. Initialization overwrites its entries but never clears
        /// them.
        /// </summary>
        public static ConcurrentDictionary<string, VarEnum> TypeProperties = new ConcurrentDictionary<string, VarEnum>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the filtered set returned by GetSystemProperties. Names are compared
        /// case-insensitively, and the dictionary is emptied and refilled by each initialization.
        /// </summary>
        private static ConcurrentDictionary<string, SystemPropertyItem> visibleProperties = new ConcurrentDictionary<string, SystemPropertyItem>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds only names that pass IsFullTextSystemProperty, so it has at most four entries.
        /// </summary>
        private static ConcurrentDictionary<string, SystemPropertyItem> fullTextProperties = new ConcurrentDictionary<string, SystemPropertyItem>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds two fixed entries that initialization never clears. GetProperty checks them last,
        /// so an enumerated property with the same name takes precedence.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SystemPropertyItem> mutexProperties = new ConcurrentDictionary<string, SystemPropertyItem>(new[]
        {
            new KeyValuePair<string, SystemPropertyItem>("Zallevel.SearchManager.MutexUser"
                , new SystemPropertyItem("Zallevel.SearchManager.MutexUser", "ユーザー名", VarEnum.VT_BSTR, true, false)),

            new KeyValuePair<string, SystemPropertyItem>("Zallevel.SearchManager.MutexComment"
                , new SystemPropertyItem("Zallevel.SearchManager.MutexComment", "コメント", VarEnum.VT_BSTR, true, false))
        }, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// プロパティアイテムの取得
        /// </summary>
        /// <param name="canonicalname"></param>
        /// <returns></returns>
        public static SystemPropertyItem GetProperty(string canonicalname)
        {
            // Returns early for a null or empty name, because ConcurrentDictionary lookups throw
            // on a null key.
            if (string.IsNullOrEmpty(canonicalname)) return null;
            // A name is looked up in visible, then full-text, then fixed entries, and the first
            // hit is returned.
            if (visibleProperties.TryGetValue(canonicalname, out SystemPropertyItem retItem)) return retItem;
            else if (fullTextProperties.TryGetValue(canonicalname, out retItem)) return retItem;
            else if (mutexProperties.TryGetValue(canonicalname, out retItem)) return retItem;
            else return null;
        }
        /// <summary>
        /// プロパティアイテムリストの取得
        /// </summary>
        /// <returns></returns>
        public static List<SystemPropertyItem> GetSystemProperties()
        {
            // Returns a snapshot copy, so a later initialization does not change a list already
            // handed out; the order of items is not defined.
            return visibleProperties.Values.ToList();
        }

        /// <summary>
        /// システムプロパティアイテムコレクションの初期化
        /// </summary>
        static SystemProperty()
        {
            // Runs once, before the first use of any member. Errors are logged inside the
            // initializer, so the class remains usable with possibly empty collections.
            AllSystemProperties_Initialize();
        }

        /// <summary>
        /// Reads the value inline in the PropVariant according to its VT code. Unhandled types and
        /// any exception during conversion produce null.
        /// </summary>
        public static Object ValueItemFromPropVariant(PropVariant prop, VarEnum type)
        {
            try
            {        
                // For VT_LPWSTR this field holds a pointer to a UTF-16 string, not the value
                // itself.
                var valueptr = prop.valueData;
                switch (prop.valueType)
                {
                    /* https://msdn.microsoft.com/ja-jp/library/windows/desktop/aa380072(v=vs.85).aspx 
                     */
                    case (ushort)VarEnum.VT_FILETIME:
                        Int64 int64value = prop.valueData.ToInt64();
                        break;
                    case (ushort)VarEnum.VT_BOOL:
                        // A VARIANT_BOOL is 16 bits, with -1 for true and 0 for false. Only the
                        // low 16 bits are kept, and any non-zero result counts as true; for
                        // example, 0xFFFF becomes -1 and then true.
                        Int16 variantBool = (Int16)prop.valueData.ToInt32();
                        return variantBool != 0;
                    case (ushort)VarEnum.VT_UI2:
                        // A VT_UI2 value is boxed as Int64 rather than UInt16, so callers
                        // comparing values must expect a long.
                        return prop.valueData.ToInt64();
                    case (ushort)VarEnum.VT_LPWSTR:
                        // PtrToStringUni reads up to the terminating null and returns null for a
                        // zero pointer.
                        return Marshal.PtrToStringUni(valueptr);
                    case (ushort)VarEnum.VT_I4:
                    case (ushort)VarEnum.VT_UI4:
                        // VT_I4 and VT_UI4 both box as Int32, from the low 32 bits of the field. A
                        // VT_UI4 value above Int32.MaxValue comes back negative.
                        return (Int32)prop.valueData.ToInt64();
                    case (ushort)VarEnum.VT_R8:
                        // The 8 bytes hold the IEEE bits; in a 32-bit process the high half is in
                        // valueDataExt.
                        return BitConverter.Int64BitsToDouble(IntPtr.Size == 8 ? prop.valueData.ToInt64() : ((long)prop.valueDataExt << 32) | (uint)prop.valueData.ToInt32());
                    default:
                        break;
                }
                // Any type without a return above, VT_FILETIME included, yields null. Callers
                // treat null as a value that cannot be converted.
                return null;
            }
            catch   
            {
                // Conversion failures are swallowed and reported only as null.
                return null;
            }
        }
        /// <summary>
        /// 全文検索プロパティかどうか
        /// </summary>
        /// <param name="canonicalname"></param>
        /// <returns></returns>
        public static bool IsFullTextSystemProperty(string canonicalname)
        {
            // Compares case-insensitively against the four generic names. A null name never equals
            // any of them, so it gives false.
            string[] strlist =
            {
                "System.Generic.String",
                "System.Generic.Integer",
                "System.Generic.FloatingPoint",
                "System.Generic.DateTime"
            };
            if (strlist.Any(o => string.Compare(canonicalname, o, true) == 0))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Builds the item for a full-text property without the column filters applied to visible
        /// properties. The group-by result starts true and becomes false only when GetTypeFlags
        /// succeeds and CANGROUPBY is missing. That result is passed to the item's IsEnableTree.
        /// </summary>
        private static void Init_AllTextSystemProperty(string name, IPropertyDescription iPropertyDescription)
        {
            bool isusing = true;
            if (iPropertyDescription.GetTypeFlags(PROPDESC_TYPE_FLAGS.PDTF_MASK_ALL, out var flags) == HRESULT.S_OK)
            {
                if (!flags.HasFlag(PROPDESC_TYPE_FLAGS.PDTF_CANGROUPBY))
                {
                    isusing = false;
                }
            }
            iPropertyDescription.GetPropertyType(out VarEnum vtype);
            iPropertyDescription.GetDisplayType(out PROPDESC_DISPLAYTYPE displaytype);
            
            string displayname = string.Empty;
            iPropertyDescription.GetDisplayName(out displayname);
            // Rewrites すべて as 全て in the display name before storing it.
            displayname = displayname.Replace("すべて","全て");

            // A DATETIME display type makes the item a date item with relative-date choices. An
            // existing entry with the same name is overwritten.
            fullTextProperties[name] = new SystemPropertyItem(name, displayname, vtype, isusing, displaytype == PROPDESC_DISPLAYTYPE.PDDT_DATETIME);
        }

        /// <summary>
        /// Can be called again to rebuild the caches. Any exception stops the loop, leaving
        /// whatever entries were added before it.
        /// </summary>
        public static void AllSystemProperties_Initialize()
        {
            try
            {
                // Both caches are cleared so that a rebuild drops properties that are no longer
                // registered.
                fullTextProperties.Clear();
                visibleProperties.Clear();
                IPropertySystem ipropsystem;
                var guid = new Guid("CA724E8A-C3E6-442B-88A4-6FB0DB8035A3"); //IPropertySystem guid
                // Fills ipropsystem with the IPropertySystem interface for the GUID given. If it
                // stays null, both caches stay empty.
                Native.PSGetPropertySystem(ref guid, out ipropsystem);
                if (ipropsystem == null) return;

                //Property list  
                IPropertyDescriptionList iPropertyDescriptionList = null;
                Guid listguid = new Guid("{1F9FC1D0-C39B-4B26-817F-011967D3440E}"); //IPropertyDescriptionList guid
                // Passes filter value 0 to the enumeration and requests the description-list
                // interface.
                ipropsystem.EnumeratePropertyDescriptions(0u, ref listguid, out iPropertyDescriptionList);
                if (iPropertyDescriptionList == null) return;
                uint count = 0;
                iPropertyDescriptionList.GetCount(out count);
                for (uint i = 0; i < count; ++i)
                {
                    IPropertyDescription iPropertyDescription = null;
                    var refiid = new Guid("6F79D558-3E96-4549-A1D1-7D75D2288814"); //ref  IPropertyDescription guid
                    iPropertyDescriptionList.GetAt(i, ref refiid, out iPropertyDescription);
                    // Entries whose interface cannot be obtained are skipped, not treated as
                    // errors.
                    if (iPropertyDescription == null) continue;
                    bool isusing = true;
                    string canonicalname = string.Empty;
                    iPropertyDescription.GetCanonicalName(out canonicalname);
                    if (string.IsNullOrEmpty(canonicalname)) continue;
                    iPropertyDescription.GetPropertyType(out VarEnum vtype);
                    //type
                    TypeProperties[canonicalname] = vtype;

                    // Full-text names are handled only by Init_AllTextSystemProperty and never
                    // reach visibleProperties.
                    if (IsFullTextSystemProperty(canonicalname))
                    {
                        Init_AllTextSystemProperty(canonicalname, iPropertyDescription);
                        continue;
                    }
                    string displayname = string.Empty;
                    // A property needs a display name, both a successful call and a non-empty
                    // result, to be listed.
                    if (iPropertyDescription.GetDisplayName(out displayname) != HRESULT.S_OK) continue;
                    if (string.IsNullOrEmpty(displayname)) continue;
                    // An index type equal to PDSIF_DEFAULT, or lacking PDSIF_ISCOLUMN, excludes
                    // the property.
                    PROPDESC_SEARCHINFO_FLAGS index_type = Utility.GetColumnIndexType(iPropertyDescription);
                    if (index_type == PROPDESC_SEARCHINFO_FLAGS.PDSIF_DEFAULT) continue;
                    if ((index_type & PROPDESC_SEARCHINFO_FLAGS.PDSIF_ISCOLUMN) == 0)
                        continue;
                    // When the type flags cannot be read, both checks below are skipped: the
                    // group-by value stays true and viewability is not checked.
                    if (iPropertyDescription.GetTypeFlags(PROPDESC_TYPE_FLAGS.PDTF_MASK_ALL, out var flags) == HRESULT.S_OK)
                    {
                        if (!flags.HasFlag(PROPDESC_TYPE_FLAGS.PDTF_CANGROUPBY))
                        {
                            isusing = false;
                        }
                        if (!flags.HasFlag(PROPDESC_TYPE_FLAGS.PDTF_ISVIEWABLE))
                        {
                            // A property that is not viewable is dropped unless its name is one of
                            // these three, compared case-insensitively.
                            if ((string.Compare(canonicalname, "Zallevel.CadsuperFx2.CharElement", StringComparison.OrdinalIgnoreCase) != 0) &&
                                (string.Compare(canonicalname, "Zallevel.CadsuperFx2.DimElement", StringComparison.OrdinalIgnoreCase) != 0) &&
                                (string.Compare(canonicalname, "Zallevel.CadsuperFx2.PartsName", StringComparison.OrdinalIgnoreCase) != 0))
                                continue;
                        }
                    }
                    if (iPropertyDescription.GetViewFlags(out PROPDESC_VIEW_FLAGS viewflags) == HRESULT.S_OK)
                    {
                        // Properties flagged hidden in their view flags are dropped.
                        if (viewflags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_HIDDEN))
                            continue;
                    }
                    if ((iPropertyDescription.GetDisplayType(out PROPDESC_DISPLAYTYPE displaytype) != HRESULT.S_OK)) continue;
                    // Enumerated properties become list items only when GetEnumPropertyList
                    // succeeds with at least one choice. Otherwise they fall through to a plain
                    // item.
                    if (displaytype == PROPDESC_DISPLAYTYPE.PDDT_ENUMERATED)
                    {
                        if (GetEnumPropertyList(iPropertyDescription, vtype, out List<KeyValuePair<string, object>> templist, out var maxvalue))
                        {
                            if (templist.Count > 0)
                            {

                                // An end-range value makes the item a range item; without one it
                                // is a default list item.
                                var item = (maxvalue != null) ? new SystemPropertyItem(canonicalname, displayname, vtype, isusing, templist, maxvalue) :
                                    new SystemPropertyItem(canonicalname, displayname, vtype, isusing, templist);
                                visibleProperties[canonicalname] = item;
                                continue;
                            }
                        }
                    }
                    else if (displaytype == PROPDESC_DISPLAYTYPE.PDDT_DATETIME)
                    {
                        // The date flag gives the item the shared relative-date choices.
                        var item = new SystemPropertyItem(canonicalname, displayname, vtype, isusing, true);
                        visibleProperties[canonicalname] = item;
                        continue;
                    }
                    // Any property not handled above is stored as a plain item with no choices.
                    visibleProperties[canonicalname] = new SystemPropertyItem(canonicalname, displayname, vtype, isusing);
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // COM errors are logged the same way as other exceptions, and the caches keep the
                // entries added so far.
                Log.WriteLine(ex.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Collects the display choices of an enumerated property and any end-of-range value. Each
        /// entry is skipped when one of its calls fails. It returns true even when the list cannot
        /// be obtained or is empty, and false only after an exception, so callers must also check
        /// the list count.
        /// </summary>
        private static bool GetEnumPropertyList(IPropertyDescription iPropertyDescription, VarEnum type, out List<KeyValuePair<string, object>> keypair, out object MaxValue)
        {
            keypair = new List<KeyValuePair<string, object>>();
            MaxValue = null;
            try
            {
                Guid guid = new Guid("A99400F4-3D84-4557-94BA-1242FB2CC9A6"); // IPropertyEnumTypeList guid
                if (iPropertyDescription.GetEnumTypeList(ref guid, out IPropertyEnumTypeList proplist) == HRESULT.S_OK)
                {
                    if (proplist != null)
                    {
                        uint count = 0;
                        proplist.GetCount(out count);
                        if (count != 0)
                        {
                            for (uint i = 0; i < count; ++i)
                            {
                                Guid refguid = new Guid("11E1FBF9-2D56-4A6B-8DB3-7CD193A471F2"); //IPropertyEnumType guid
                                // A non-zero HRESULT means failure here, and the entry is skipped.
                                if (proplist.GetAt(i, ref refguid, out IPropertyEnumType penumtype) != 0) continue;
                                if (penumtype == null) continue;
                                if (penumtype.GetEnumType(out PROPENUMTYPE enumtype) != 0) continue;
                                switch (enumtype)
                                {
                                    // A default value contributes its display text as both the key
                                    // and the value.
                                    case PROPENUMTYPE.PET_DEFAULTVALUE:
                                        {
                                            string str = string.Empty;
                                            // Inside the switch, continue moves on to the next
                                            // enum entry rather than leaving the switch.
                                            if (penumtype.GetDisplayText(out str) != HRESULT.S_OK || string.IsNullOrEmpty(str)) continue;
                                            keypair.Add(new System.Collections.Generic.KeyValuePair<string, object>(str, str));
                                            break;
                                        }
                                    // Sets the maximum for the range. If several end-range entries
                                    // exist, the last one wins, and the maximum stays null when
                                    // conversion fails.
                                    case PROPENUMTYPE.PET_ENDRANGE:
                                        {
                                            if (penumtype.GetValue(out PropVariant prop) == HRESULT.S_OK)
                                            {
                                                MaxValue = ValueItemFromPropVariant(prop, type);
                                            }
                                        }
                                        break;
                                    // A ranged value pairs its display text with its range
                                    // minimum. Choices whose minimum cannot be converted are left
                                    // out.
                                    case PROPENUMTYPE.PET_RANGEDVALUE:
                                        {
                                            string str = string.Empty;
                                            if (penumtype.GetDisplayText(out str) != HRESULT.S_OK || string.IsNullOrEmpty(str)) continue;
                                            if (penumtype.GetRangeMinValue(out PropVariant prop) == HRESULT.S_OK)
                                            {
                                                object propValue = ValueItemFromPropVariant(prop, type);
                                                if (propValue != null)
                                                {
                                                    keypair.Add(new System.Collections.Generic.KeyValuePair<string, object>(str, propValue));
                                                }
                                            }
                                        }
                                        break;
                                    // Every other kind pairs its display text with its value. When
                                    // GetRangeMinValue succeeds, the value is read again with
                                    // GetValue, and the entry is skipped if that call fails.
                                    default:
                                        {
                                            string str = string.Empty;
                                            if (penumtype.GetDisplayText(out str) != HRESULT.S_OK || string.IsNullOrEmpty(str)) continue;
                                            if (penumtype.GetRangeMinValue(out PropVariant prop) == HRESULT.S_OK)
                                            {
                                                if (penumtype.GetValue(out prop) != 0)
                                                {
                                                    continue;
                                                }
                                            }
                                            object propValue = ValueItemFromPropVariant(prop, type);
                                            if (propValue == null) continue;
                                            keypair.Add(new System.Collections.Generic.KeyValuePair<string, object>(str, propValue));
                                            break;
                                        }
                                }  
                            }
                        }
                    }
                }
                // The list may be empty at this point, which is why the caller tests Count.
                return true;
            }
            catch (Exception ex)
            {
                // Returns false with whatever entries were collected before the exception.
                System.Diagnostics.Trace.Write(ex.ToString());
                return false;
            }
        }
    }
    /// <summary>
    /// Describes one property for display: its canonical and display names, value type, the format
    /// chosen by GetFormatType, and an optional list of choices whose kind PropEnumType records.
    /// </summary>
    public class SystemPropertyItem
    {
        private string _canonicalname;
        private VarEnum _type;
        private string _displayname;
        private bool _isusing;
        private bool _isEnableTree;

        
        /// <summary>
        /// Stays eNone for plain items. The constructors set it to eDateType, eDefalutType or
        /// eRangeType.
        /// </summary>
        public PropertyEnumType PropEnumType = PropertyEnumType.eNone;
        /// <summary>
        /// Starts empty. Lists passed in or shared are stored by reference, not copied.
        /// </summary>
        List<KeyValuePair<string, object>> enumobjectlist = new List<KeyValuePair<string, object>>();
        private PropertyItemFormat format = PropertyItemFormat.eText;
        /// <summary>
        /// Only the range constructor sets this value.
        /// </summary>
        public Object Maxvalue = null;

        /// <summary>
        /// Leaves the names null and the format at eText, because GetFormatType is not run.
        /// </summary>
        public SystemPropertyItem()
        {

        }
        /// <summary>
        /// When isDateType is true, the item gets the relative-date choices.
        /// </summary>
        public SystemPropertyItem(string canonicalname, string displayname, VarEnum type, bool isEnableTree, bool isDateType=false)
        {
            _canonicalname = canonicalname;
            _displayname = displayname;
            _type = type;
            _isEnableTree = isEnableTree;
            if (isDateType)
            {
                PropEnumType = PropertyEnumType.eDateType;
                // Every date item shares this one static list, so a change made through any item
                // is seen by all of them.
                enumobjectlist = EnumDateItemEx.EnumObjectList;
            }
            // Format must be computed after _canonicalname is assigned, because GetFormatType
            // checks the name first.
            format = GetFormatType(type);
        }
        /// <summary>
        /// Holds the caller's list of choices itself, with PropEnumType marking a plain choice
        /// list.
        /// </summary>
        public SystemPropertyItem(string canonicalname, string displayname, VarEnum type, bool isEnableTree, List<KeyValuePair<string, object>> list)
        {
            _canonicalname = canonicalname;
            _displayname = displayname;
            _type = type;
            _isEnableTree = isEnableTree;
            PropEnumType = PropertyEnumType.eDefalutType;
            enumobjectlist = list;
            format = GetFormatType(type);
        }
        /// <summary>
        /// Like the list constructor, but also keeps the end-of-range value and marks the item as a
        /// range.
        /// </summary>
        public SystemPropertyItem(string canonicalname, string displayname, VarEnum type, bool isEnableTree, List<KeyValuePair<string, object>> list, Object maxvalue)
        {
            _canonicalname = canonicalname;
            _displayname = displayname;
            _type = type;
            _isEnableTree = isEnableTree;
            PropEnumType = PropertyEnumType.eRangeType;
            Maxvalue = maxvalue;
            enumobjectlist = list;
            format = GetFormatType(type);
        }
        
        /// <summary>
        /// 表示記述
        /// </summary>
        public PropertyItemFormat Format {
            get { return format; }
        }
        /// <summary>
        /// 列挙値
        /// </summary>
        public List<KeyValuePair<string, object>> EnumObjectlist {
            // Returns the stored list itself, so edits made through this property change the
            // item's choices.
            get { return enumobjectlist; }
        }
        /// <summary>
        /// プロパティ記述
        /// </summary>
        public string CanonicalName
        {
            get { return _canonicalname; }
            set { _canonicalname = value; }
        }
        /// <summary>
        /// 値型
        /// </summary>
        public VarEnum Type
        {
            get { return _type; }
            set { _type = value; }
        }
        /// <summary>
        /// 表示名
        /// </summary>
        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; }
        }

        //分析を使用するか
        public bool IsUsing {
            get { return _isusing; }
            set { _isusing = value; }
        }
        public bool IsEnableTree
        {
            get { return _isEnableTree; }
            set { _isEnableTree = value; }
        }


        /// <summary>
        /// Checks in a fixed order: a full-text name gives eWordMatch whatever its type. Next come
        /// FILETIME, then unsigned integers and doubles, then booleans. For example,
        /// System.Generic.Integer gives eWordMatch, while VT_I4 on any other name gives eText,
        /// because signed integers are not in the numeric list.
        /// </summary>
        PropertyItemFormat GetFormatType(VarEnum type)
        {
            if (SystemProperty.IsFullTextSystemProperty(_canonicalname))
                return PropertyItemFormat.eWordMatch;
            if (type == VarEnum.VT_FILETIME) return PropertyItemFormat.eCalender;
            if (type == VarEnum.VT_UI8 || type == VarEnum.VT_UI4 || type == VarEnum.VT_UI2
                || type == VarEnum.VT_UI1 || type == VarEnum.VT_R8)
                return PropertyItemFormat.eNumValue;
            if (type == VarEnum.VT_BOOL)
                return PropertyItemFormat.eBoolean;
                return PropertyItemFormat.eText;
        }
    }
    /// <summary>
    /// 日付項目の定義
    /// </summary>
    public static class EnumDateItemEx
    {
        const string Today = "今日";
        const string Yestaday = "昨日";
        const string Week = "今週";
        const string LastWeek = "先週";
        const string Month = "今月";
        const string LastMonth = "先月";
        const string Year = "今年";
        const string LastYear = "去年";
        /// <summary>
        /// Shared by every date-type SystemPropertyItem, this list is filled once by the static
        /// constructor.
        /// </summary>
        public static List<KeyValuePair<string, object>> EnumObjectList = new List<KeyValuePair<string, object>>();
        public static readonly string[] DisplayList = { Today, Yestaday, Week, LastWeek, Month, LastMonth, Year, LastYear };
        /// <summary>
        /// Kept in the same order as DisplayList and the EnumDateItem values, because both lookups
        /// turn the array index straight into an EnumDateItem. Reordering any one of them breaks
        /// the mapping.
        /// </summary>
        public static readonly string[] EnumMSList
                                        = { "R00UUUUUUUUZDNNU",
                                            "R00UUUUUUUUD-1DNNU",
                                            "R00UUUUUUUUZWNNU",
                                            "R00UUUUUUUUW-1WNNU",
                                            "R00UUUUUUUUZMNNU",
                                            "R00UUUUUUUUM-1MNNU",
                                            "R00UUUUUUUUZYNNU",
                                            "R00UUUUUUUUY-1YNNU",};
        /// <summary>
        /// Adds the choices in the same order as DisplayList, so index i pairs with EnumDateItem
        /// value i.
        /// </summary>
        static EnumDateItemEx()
        {
            EnumObjectList.Add(new KeyValuePair<string, object>(Today, EnumDateItem.eToday));
            EnumObjectList.Add(new KeyValuePair<string, object>(Yestaday, EnumDateItem.eYestaday));
            EnumObjectList.Add(new KeyValuePair<string, object>(Week, EnumDateItem.eWeek));
            EnumObjectList.Add(new KeyValuePair<string, object>(LastWeek, EnumDateItem.eLastWeek));
            EnumObjectList.Add(new KeyValuePair<string, object>(Month, EnumDateItem.eMonth));
            EnumObjectList.Add(new KeyValuePair<string, object>(LastMonth, EnumDateItem.eLastMonth));
            EnumObjectList.Add(new KeyValuePair<string, object>(Year, EnumDateItem.eYear));
            EnumObjectList.Add(new KeyValuePair<string, object>(LastYear, EnumDateItem.eLastYear));
        }
        /// <summary>
        /// Compares case-sensitively using the current culture. On a match, the array index becomes
        /// the EnumDateItem; otherwise item is left unchanged.
        /// </summary>
        public static bool GetItemIndex(string value, ref EnumDateItem item)
        {
            for(int i=0; i< EnumMSList.Count(); ++i)
            {
                if (string.Compare(value, EnumMSList[i]) == 0)
                {
                    item = (EnumDateItem)i;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches a display name case-insensitively and returns the start date of its period. The
        /// date is formatted with DateTime.ToString in the current culture, including the midnight
        /// time. For example, 今日 gives today's date followed by the time 0:00:00.
        /// </summary>
        public static bool IsEnumString(string str, out string timestr)
        {
            timestr = string.Empty;
            for(int i=0; i< DisplayList.Length; ++i)
            {
                if(string.Compare(DisplayList[i], str,true) == 0)
                {
                    EnumDateItem item = (EnumDateItem)i;
                    DateTime? datetime = GetDateTimeValue(item);
                    if(datetime != null)
                    {
                        timestr = datetime.ToString();
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the same string as EnumMSList at the item's index, and an empty string for any
        /// other value.
        /// </summary>
        public static string GetDateMSFormatString(EnumDateItem item)
        {
            switch (item)
            {
                case EnumDateItem.eToday:
                    return "R00UUUUUUUUZDNNU";
                case EnumDateItem.eYestaday:
                    return "R00UUUUUUUUD-1DNNU";
                case EnumDateItem.eWeek:
                    return "R00UUUUUUUUZWNNU";
                case EnumDateItem.eLastWeek:
                    return "R00UUUUUUUUW-1WNNU";
                case EnumDateItem.eMonth:
                    return "R00UUUUUUUUZMNNU";
                case EnumDateItem.eLastMonth:
                    return "R00UUUUUUUUM-1MNNU";
                case EnumDateItem.eYear:
                    return "R00UUUUUUUUZYNNU";
                case EnumDateItem.eLastYear:
                    return "R00UUUUUUUUY-1YNNU";
            }
            return "";
        }
        /// <summary>
        /// Gives a half-open range that starts at midnight: start is included and end is not.
        /// Values outside the eight choices return false with both dates left at their defaults.
        /// </summary>
        public static bool GetDateTimeRangeValue(EnumDateItem item, out DateTime start, out DateTime end)
        {
            start = default(DateTime);
            end = default(DateTime);
            DateTime currenttime = DateTime.Today;
            switch (item)
            {
                case EnumDateItem.eToday:
                    start = DateTime.Today;
                    end = start.AddDays(1);
                    return true;
                case EnumDateItem.eYestaday:
                    end = DateTime.Today;
                    start = end.AddDays(-1);
                    return true;
                case EnumDateItem.eWeek:
                    // Weeks start on Sunday because DayOfWeek.Sunday is 0. On a Wednesday (value
                    // 3), start is three days back and end is the following Sunday.
                    start = currenttime.AddDays(0 - (int)currenttime.DayOfWeek);
                    end = start.AddDays(7);
                    return true;
                case EnumDateItem.eLastWeek:
                    // Last week runs from the Sunday seven days before this week's Sunday up to
                    // this week's Sunday.
                    start = currenttime.AddDays(0 - (int)currenttime.DayOfWeek).AddDays(-7);
                    end = currenttime.AddDays(0 - (int)currenttime.DayOfWeek);
                    return true;
                case EnumDateItem.eMonth:
                    // The month range runs from the first of the month to the first of the next
                    // month. AddMonths handles the rollover into a new year.
                    start = new DateTime(currenttime.Year, currenttime.Month, 1,0,0,0);
                    end = start.AddMonths(1);
                    return true;
                case EnumDateItem.eLastMonth:
                    DateTime tempday = new DateTime(currenttime.Year, currenttime.Month, 1, 0, 0, 0);
                    start =  tempday.AddMonths(-1);
                    end = tempday;
                    return true;
                case EnumDateItem.eYear:
                    DateTime yearday = new DateTime(currenttime.Year, 1, 1, 0, 0, 0);
                    start = yearday;
                    end = yearday.AddYears(1);
                    return true;
                case EnumDateItem.eLastYear:
                    // Last year ends at midnight on the first of January of the current year and
                    // starts one year earlier.
                    end = new DateTime(currenttime.Year, 1, 1);
                    start = end.AddYears(-1);
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns one date, at midnight, for the item. Unknown values and exceptions give null.
        /// </summary>
        public static DateTime? GetDateTimeValue(EnumDateItem item)
        {
            try
            {
                DateTime currenttime = System.DateTime.Today;
                switch (item)
                {
                    case EnumDateItem.eToday:
                        return DateTime.Today;
                    case EnumDateItem.eYestaday:
                        return currenttime.AddDays(-1);
                    case EnumDateItem.eWeek:
                        return currenttime.AddDays(0 - (int)currenttime.DayOfWeek);
                    case EnumDateItem.eLastWeek:
                        return currenttime.AddDays(0 - (int)currenttime.DayOfWeek - 6);
                    case EnumDateItem.eMonth:
                        DateTime firstday = new DateTime(currenttime.Year, currenttime.Month, 1);
                        return firstday;
                    case EnumDateItem.eLastMonth:
                        firstday = new DateTime(currenttime.Year, currenttime.Month, 1);
                        return firstday.AddMonths(-1);
                    case EnumDateItem.eYear:
                        DateTime yearday = new DateTime(currenttime.Year, 1, 1);
                        return yearday;
                    case EnumDateItem.eLastYear:
                        yearday = new DateTime(currenttime.Year, 1, 1);
                        return yearday.AddYears(-1);
                }
                return null;
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                return null;
            }
        }
        /// <summary>
        /// Formats the same dates as GetDateTimeValue with ToShortDateString, so the text follows
        /// the current culture. Unknown items and exceptions give an empty string.
        /// </summary>
        public static string GetDateString(EnumDateItem item)
        {
            try
            {
                DateTime currenttime = DateTime.Today;
                switch (item)
                {
                    case EnumDateItem.eToday:
                        return currenttime.ToShortDateString();
                    case EnumDateItem.eYestaday:
                        return currenttime.AddDays(-1).ToShortDateString();
                    case EnumDateItem.eWeek:
                        return currenttime.AddDays(0 - (int)currenttime.DayOfWeek).ToShortDateString();
                    case EnumDateItem.eLastWeek:
                        return currenttime.AddDays(0 - (int)currenttime.DayOfWeek - 6).ToShortDateString();
                    case EnumDateItem.eMonth:
                        var firstday = new DateTime(currenttime.Year, currenttime.Month, 1);
                        return firstday.ToShortDateString();
                    case EnumDateItem.eLastMonth:
                        firstday = new DateTime(currenttime.Year, currenttime.Month, 1);
                        return firstday.AddMonths(-1).ToShortDateString();
                    case EnumDateItem.eYear:
                        var yearday = new DateTime(currenttime.Year, 1, 1);
                        return yearday.ToShortDateString();
                    case EnumDateItem.eLastYear:
                        yearday = new DateTime(currenttime.Year, 1, 1);
                        return yearday.AddYears(-1).ToShortDateString();
                }
                return "";
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.ToString());
                return "";
            }
        }

    }
}
