/*
 * Declares a document's configurations and their manager as embedded COM interop interfaces, which
 * the runtime matches to the library's types through TypeIdentifier and the GUID.
 * SWDocumentManager reaches ISwDMConfigurationMgr through ISwDMDocument.ConfigurationManager,
 * counts or lists the configuration names, then looks one up by name to read its custom
 * properties. The object results are VARIANTs that callers cast to string[].
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace SwDocumentMgr
{
    [TypeIdentifier]
    [Guid("CE19D710-941C-45A7-8C95-10346B6C81F0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface ISwDMConfiguration
    {
        [return: MarshalAs(UnmanagedType.BStr)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        string GetCustomProperty([MarshalAs(UnmanagedType.BStr), In] string FieldName, out SwDmCustomInfoType type);

        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object GetCustomPropertyNames();
    }

    [Guid("6C2E5743-A4D8-49F9-8DBD-86C53B68C01D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    [TypeIdentifier]
    public interface ISwDMConfigurationMgr
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        int GetConfigurationCount();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ISwDMConfiguration GetConfigurationByName([MarshalAs(UnmanagedType.BStr), In] string ConfigurationName);

        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object GetConfigurationNames();
    }
}
