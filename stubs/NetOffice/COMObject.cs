// Stand-in for NetOffice's COMObject base class (NetOffice.dll): the IDisposable that the Office
// wrappers share. Office is a host program that is not here, so creating an Application fails as
// it does on a machine without Office: a COMException "class not registered" from the constructor.
using System;
using System.Runtime.InteropServices;

namespace NetOffice
{
	public abstract class COMObject : IDisposable
	{
		private const int ClassNotRegistered = unchecked((int)0x80040154); // REGDB_E_CLASSNOTREG

		internal COMObject()
		{
		}

		/// <summary>The error that a call into a missing Office gives.</summary>
		internal static COMException NotAvailable(string progId)
		{
			return new COMException(string.Format("Retrieving the COM class factory for {0} failed: class not registered (0x80040154). Office is not installed.", progId), ClassNotRegistered);
		}

		public void Dispose()
		{
		}
	}
}
