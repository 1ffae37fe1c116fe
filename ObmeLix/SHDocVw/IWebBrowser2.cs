/*
 * Declares COM interop views of the browser automation interfaces so managed code can navigate, go
 * back, refresh, stop and read the current URL, busy state, name and window handle. Each member
 * carries a DispId, so calls made through dispatch resolve by these numeric ids.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    [DefaultMember("Name")]
    [ComImport]
    public interface IWebBrowserApp : IWebBrowser
    {
        [DispId(0)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }

    /// <summary>
    /// Name is redeclared here with the same dispatch id 0 that IWebBrowserApp uses, and
    /// DefaultMember marks it as the default member.
    /// </summary>
    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), DefaultMember("Name")]
    public interface IWebBrowser2 : IWebBrowserApp
    {
        [DispId(100)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void GoBack();
        /// <summary>
        /// URL travels as a BSTR; each optional argument is a boxed object passed by reference and
        /// marshalled as a VARIANT through UnmanagedType.Struct.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(104)]
        void Navigate([MarshalAs(UnmanagedType.BStr), In] string URL, [MarshalAs(UnmanagedType.Struct), In, Optional] ref object Flags, [MarshalAs(UnmanagedType.Struct), In, Optional] ref object TargetFrameName, [MarshalAs(UnmanagedType.Struct), In, Optional] ref object PostData, [Optional, In, MarshalAs(UnmanagedType.Struct)] ref object Headers);
        /// <summary>
        /// Level is marshalled as a VARIANT like the Navigate options.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(105)]
        void Refresh2([Optional, In, MarshalAs(UnmanagedType.Struct)] ref object Level);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(106)]
        void Stop();

        [DispId(211)]
        string LocationURL
        {
            [DispId(211)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(212)]
        bool Busy
        {
            [DispId(212)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        /// <summary>
        /// The window handle is read through the negative dispatch id -515 and exposed as a 64-bit
        /// long.
        /// </summary>
        [DispId(-515)]
        long HWND
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(-515)]
            get;
        }
    }
}
