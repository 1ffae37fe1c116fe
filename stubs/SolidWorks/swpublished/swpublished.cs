// Stand-in for the SOLIDWORKS add-in interface (SolidWorks.Interop.swpublished) that an add-in
// implements; SOLIDWORKS is not rebuilt. The host (stubs/SolidWorks/host) calls it.
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.swpublished
{
	[ComImport, Guid("9AB2D4E6-0A1C-4E3F-8B5D-7F9A1C3E5B70")]
	public interface ISwAddin
	{
		bool ConnectToSW(object ThisSW, int Cookie);
		bool DisconnectFromSW();
	}
}
