/*
 * Extends ISwDMDocument12 with the call that lists external references under a search option. It
 * returns the file paths plus parallel arrays of reference status, virtual flags and timestamps as
 * out VARIANTs.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SwDocumentMgr
{
    [Guid("304F1E9E-9096-466A-A3A6-379C0AC630A6")]
    [TypeIdentifier]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface ISwDMDocument13 : ISwDMDocument12
    {
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object GetAllExternalReferences4([MarshalAs(UnmanagedType.Interface), In] SwDMSearchOption pSrcOption, [MarshalAs(UnmanagedType.Struct)] out object brokenRefVar, [MarshalAs(UnmanagedType.Struct)] out object IsVirtual, [MarshalAs(UnmanagedType.Struct)] out object TimeStamp);
    }
}
