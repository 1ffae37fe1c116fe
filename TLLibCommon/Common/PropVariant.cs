/*
 * Declares interop types for the Windows property system: the PROPERTYKEY and PROPVARIANT layouts,
 * the flag enums that property descriptions use, and COM interfaces for descriptions, description
 * lists and enum types. IPropertySystem hands out IPropertyDescription or IPropertyDescriptionList
 * objects. A description yields its key, names and flags, and through GetEnumTypeList an
 * IPropertyEnumTypeList whose entries are IPropertyEnumType values read as PropVariant. Each
 * interface is IUnknown-based, so its methods are bound by vtable slot in declaration order.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.IO.Compression;

using FileTime = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace ObmeLix.Common {
    #region [COM Interface]
    /// <summary>
    /// Pack = 4 keeps the 16-byte Guid followed by the 4-byte pid at 20 bytes with no trailing
    /// padding, the size of the native PROPERTYKEY.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PROPERTYKEY {
        public Guid fmtid;
        public uint pid;
    }

    /// <summary>
    /// Mirrors the native PROPVARIANT: a 2-byte type tag and 6 reserved bytes, then the value
    /// union. In a 32-bit process that is 8 + 4 + 4 = 16 bytes; in a 64-bit process the IntPtr
    /// takes 8 bytes and the Int32 pads out to 24, matching both native sizes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PropVariant {
        /// <summary>
        /// valueType is the VARTYPE that says how to read valueData and valueDataExt; the struct
        /// itself holds only the raw bits.
        /// </summary>
        public ushort valueType;

        private ushort wReserved1;
        private ushort wReserved2;
        private ushort wReserved3;
        /// <summary>
        /// valueData holds the first pointer-sized part of the union, either a pointer or a small
        /// value; valueDataExt holds the next four bytes, such as the high half of a 64-bit value
        /// in a 32-bit process.
        /// </summary>
        public IntPtr valueData;
        public Int32 valueDataExt;
    }

    /// <summary>
    /// Values run 0 to 4 rather than one bit each, so PDDT_DATETIME (3) overlaps the bits of
    /// PDDT_NUMBER (1) and PDDT_BOOLEAN (2); whole values are compared, not single bits.
    /// </summary>
    [Flags]
    public enum PROPDESC_DISPLAYTYPE {
        PDDT_STRING = 0,
        PDDT_NUMBER = 1,
        PDDT_BOOLEAN = 2,
        PDDT_DATETIME = 3,
        PDDT_ENUMERATED = 4
    }

    [Flags]
    public enum PROPDESC_TYPE_FLAGS : uint {
        PDTF_DEFAULT = 0x00000000,
        PDTF_MULTIPLEVALUES = 0x00000001,
        PDTF_ISINNATE = 0x00000002,
        PDTF_ISGROUP = 0x00000004,
        PDTF_CANGROUPBY = 0x00000008,
        PDTF_CANSTACKBY = 0x00000010,
        PDTF_ISTREEPROPERTY = 0x00000020,
        PDTF_INCLUDEINFULLTEXTQUERY = 0x00000040,
        PDTF_ISVIEWABLE = 0x00000080,
        PDTF_ISQUERYABLE = 0x00000100,
        PDTF_CANBEPURGED = 0x00000200,
        PDTF_SEARCHRAWVALUE = 0x00000400,
        PDTF_ISSYSTEMPROPERTY = 0x80000000,
        /// <summary>
        /// 0x7FF is the eleven bits from PDTF_MULTIPLEVALUES to PDTF_SEARCHRAWVALUE, and 0x80000000
        /// adds the system-property bit; passed as the GetTypeFlags mask, it asks for every flag.
        /// </summary>
        PDTF_MASK_ALL = 0x800007FF
    }

    [Flags]
    public enum PROPDESC_VIEW_FLAGS : uint {
        PDVF_DEFAULT = 0x00000000,
        PDVF_CENTERALIGN = 0x00000001,
        PDVF_RIGHTALIGN = 0x00000002,
        PDVF_BEGINNEWGROUP = 0x00000004,
        PDVF_FILLAREA = 0x00000008,
        PDVF_SORTDESCENDING = 0x00000010,
        PDVF_SHOWONLYIFPRESENT = 0x00000020,
        PDVF_SHOWBYDEFAULT = 0x00000040,
        PDVF_SHOWINPRIMARYLIST = 0x00000080,
        PDVF_SHOWINSECONDARYLIST = 0x00000100,
        PDVF_HIDELABEL = 0x00000200,
        PDVF_HIDDEN = 0x00000800,
        PDVF_CANWRAP = 0x00001000,
        /// <summary>
        /// 0x1BFF covers bits 0x1 to 0x200 plus 0x800 and 0x1000; 0x400 has no member and is left
        /// out of the mask.
        /// </summary>
        PDVF_MASK_ALL = 0x00001BFF
    }

    public enum PROPENUMTYPE {
        PET_DISCRETEVALUE = 0,
        PET_RANGEDVALUE = 1,
        PET_DEFAULTVALUE = 2,
        PET_ENDRANGE = 3
    }

    /// <summary>
    /// Method order must match the native vtable, since calls go by slot. Members marked
    /// PreserveSig return the HRESULT for the caller to check, while the others throw a
    /// COMException when the native call fails.
    /// </summary>
    [ComImport, Guid("6F79D558-3E96-4549-A1D1-7D75D2288814"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyDescription {
        void GetPropertyKey(out PROPERTYKEY pkey);
        void GetCanonicalName([MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
        [PreserveSig]
        HRESULT GetPropertyType(out VarEnum pvartype);
        [PreserveSig]
        HRESULT GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string ppszName);
        /// <summary>
        /// Returns the native string pointer as it is, with no conversion to a managed string.
        /// </summary>
        void GetEditInvitation(out IntPtr ppszInvite);
        [PreserveSig]
        HRESULT GetTypeFlags([In] PROPDESC_TYPE_FLAGS mask, out PROPDESC_TYPE_FLAGS ppdtFlags);
        [PreserveSig]
        HRESULT GetViewFlags(out PROPDESC_VIEW_FLAGS ppdvFlags);
        [PreserveSig]
        HRESULT GetDefaultColumnWidth(out uint pcxChars);
        [PreserveSig]
        HRESULT GetDisplayType(out PROPDESC_DISPLAYTYPE pdisplaytype);
        [PreserveSig]
        HRESULT GetColumnState(out object pcsFlags);
        [PreserveSig]
        HRESULT GetGroupingRange(out object pgr);
        void GetRelativeDescriptionType(out int prdt);
        void GetRelativeDescription(
            [In] object propvar1,
            [In] object propvar2,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszDesc1,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszDesc2);
        [PreserveSig]
        HRESULT GetSortDescription(out object psd);
        [PreserveSig]
        HRESULT GetSortDescriptionLabel([In] bool fDescending, out System.IntPtr ppszDescription);
        [PreserveSig]
        HRESULT GetAggregationType(out object paggtype);
        [PreserveSig]
        HRESULT GetConditionType(out object pcontype, out object popDefault);
        /// <summary>
        /// riid names the interface wanted in ppv; the result lists the enum entries defined for
        /// this property.
        /// </summary>
        [PreserveSig]
        HRESULT GetEnumTypeList([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertyEnumTypeList ppv);
    }

    [ComImport, Guid("1F9FC1D0-C39B-4B26-817F-011967D3440E"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyDescriptionList {
        void GetCount(out uint pcElem);
        /// <summary>
        /// iElem is a zero-based index below the count reported by GetCount.
        /// </summary>
        void GetAt(
            [In] uint iElem,
            [In] ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out IPropertyDescription ppv);
    }

    [ComImport, Guid("11E1FBF9-2D56-4A6B-8DB3-7CD193A471F2"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyEnumType {
        //IPropertyEnumType
        [PreserveSig]
        HRESULT GetEnumType(out PROPENUMTYPE ptype);
        /// <summary>
        /// GetValue and the range methods fill a PropVariant by value, so the caller gets only the
        /// raw type tag and data fields to interpret.
        /// </summary>
        [PreserveSig]
        HRESULT GetValue(out PropVariant ppropvar);
        [PreserveSig]
        HRESULT GetRangeMinValue(out PropVariant propvarMin);
        [PreserveSig]
        HRESULT GetRangeSetValue(out PropVariant pprovarSet);
        [PreserveSig]
        HRESULT GetDisplayText([MarshalAs(UnmanagedType.LPWStr)] out string displaynem);
    }

    [ComImport, Guid("A99400F4-3D84-4557-94BA-1242FB2CC9A6"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyEnumTypeList {
        void GetCount(out uint pctypes);
        [PreserveSig]
        HRESULT GetAt(
            [In] uint itype,
            [In] ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out IPropertyEnumType ppv);
        void GetConditionAt(
            [In] uint index,
            [In] ref Guid riid,
            out IntPtr ppv);
    }

    /// <summary>
    /// Only S_OK is named; any other result from a PreserveSig method shows up as a raw int value,
    /// so success checks compare against S_OK.
    /// </summary>
    public enum HRESULT : int {
        S_OK = 0
    }

    [Flags]
    public enum PROPDESC_SEARCHINFO_FLAGS {
        PDSIF_DEFAULT = 0x00000000,
        PDSIF_ISCOLUMN = 0x00000002
    }

    /// <summary>
    /// propsys の IPropertySystem。EnumeratePropertyDescriptions までの vtable 順を保持します。
    /// </summary>
    [ComImport, Guid("CA724E8A-C3E6-442B-88A4-6FB0DB8035A3"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertySystem {
        /// <summary>
        /// propkey goes by ref, so the 20-byte PROPERTYKEY is passed as a pointer; riid names the
        /// interface requested in ppv.
        /// </summary>
        void GetPropertyDescription([In] ref PROPERTYKEY propkey, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertyDescription ppv);
        void GetPropertyDescriptionByName([In, MarshalAs(UnmanagedType.LPWStr)] string pszCanonicalName, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertyDescription ppv);
        void GetPropertyDescriptionListFromString([In, MarshalAs(UnmanagedType.LPWStr)] string pszPropList, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertyDescriptionList ppv);
        void EnumeratePropertyDescriptions([In] uint filterOn, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertyDescriptionList ppv);
    }
    #endregion
}
