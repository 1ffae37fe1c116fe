/*
 * Exposes the Windows Search query helper through COM so that a user's query text can be turned
 * into SQL; both strings cross as null-terminated UTF-16 strings.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Microsoft.Search.Interop
{
    #region Interfaces

    [ComImport, Guid("AB310581-AC80-11D1-8DF3-00C04FB6EF63"), InterfaceType( ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISearchQueryHelper
    {

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.LPWStr)]
		string GenerateSQLFromUserQuery([In, MarshalAs(UnmanagedType.LPWStr)] string pszQuery);

    }

    #endregion
}
