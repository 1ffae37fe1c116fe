// Stand-in for the Microsoft Internet Controls interop (SHDocVw): the types that
// ObmeLix/Search/Common/Navigate.cs names and that ObmeLix/SHDocVw/IWebBrowser2.cs does not hold. Explorer has
// no COM server here, so creating ShellWindows fails and Navigate takes its error path. Compiled
// into ObmeLix beside the embedded copies of IWebBrowserApp and IWebBrowser2.
namespace SHDocVw
{
	using System.Collections;

	public interface IWebBrowser
	{
	}

	public interface WebBrowser : IWebBrowser2
	{
	}

	public interface ShellWindows : IEnumerable
	{
	}
}
