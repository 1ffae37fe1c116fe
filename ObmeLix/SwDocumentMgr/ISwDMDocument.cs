/*
 * Declares the embedded COM interop interface for an open document. SWDocumentManager uses it to
 * reach the configuration manager, to read and write document-level custom properties, to replace
 * references, and to save in place or under a new name, closing the document with CloseDoc once it
 * is done.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SwDocumentMgr
{
    [TypeIdentifier]
    [Guid("9563DEA3-1ABB-4C3E-A5FD-983F8F1A2489")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISwDMDocument
    {
        [DispId(5)]
        ISwDMConfigurationMgr ConfigurationManager
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        void ReplaceReference([MarshalAs(UnmanagedType.BStr), In] string OriginalReference, [MarshalAs(UnmanagedType.BStr), In] string ReplacementReference);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomProperty([MarshalAs(UnmanagedType.BStr), In] string FieldName, out SwDmCustomInfoType type);

        [MethodImpl(MethodImplOptions.InternalCall)]
        void SetCustomProperty([MarshalAs(UnmanagedType.BStr), In] string FieldName, [MarshalAs(UnmanagedType.BStr), In] string newValue);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetCustomPropertyNames();

        [MethodImpl(MethodImplOptions.InternalCall)]
        void CloseDoc();

        /// <summary>
        /// Save and SaveAs report failure through the returned status rather than by throwing, so
        /// callers compare the result with swDmDocumentSaveErrorNone.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        SwDmDocumentSaveError Save();

        [MethodImpl(MethodImplOptions.InternalCall)]
        SwDmDocumentSaveError SaveAs([MarshalAs(UnmanagedType.BStr), In] string saveName);
    }
}
