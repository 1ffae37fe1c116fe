/*
 * Declares Win32 functions from user32, gdi32 and propsys for direct P/Invoke, plus the constant
 * values callers pass with them; MsgBox holds the flags and the return code used with MessageBox.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObmeLix.Common
{
	/// <summary>
	/// Win32 API の呼び出しクラスです。
	/// </summary>
	public static class Native
	{
		/// <summary>
		/// Passed as hWndInsertAfter to SetWindowPos to put a window above all topmost windows, or
		/// back below them.
		/// </summary>
		public const int HWND_TOPMOST = -1;
		public const int HWND_NOTTOPMOST = -2;
		/// <summary>
		/// Combined with the Z-order values, these flags make SetWindowPos ignore X, Y, cx and cy,
		/// so only the stacking changes.
		/// </summary>
		public const uint SWP_NOSIZE = 0x0001;
		public const uint SWP_NOMOVE = 0x0002;

		/// <summary>
		/// EnumWindows のコールバック
		/// </summary>
		public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

		/// <summary>
		/// The callback delegate must stay referenced until EnumWindows returns; returning false
		/// from it stops the enumeration.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

		/// <summary>
		/// The StringBuilder needs a capacity of at least nMaxCount; the return is the number of
		/// characters copied, or 0 on failure.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		[DllImport("user32.dll")]
		public static extern IntPtr GetParent(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		[DllImport("user32.dll")]
		public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int MessageBox(IntPtr hWnd, string lpText, string lpCaption, uint uType);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// Reports failure as an HRESULT instead of throwing; riid selects the interface returned
		/// in ppv.
		/// </summary>
		[DllImport("propsys.dll")]
		public static extern int PSGetPropertySystem([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IPropertySystem ppv);
	}

	/// <summary>
	/// MessageBox の定数クラスです。
	/// </summary>
	public static class MsgBox
	{
		public const uint MB_YESNO = 0x00000004;
		public const uint MB_ICONQUESTION = 0x00000020;
		/// <summary>
		/// MessageBox returns this value when Yes is chosen in an MB_YESNO box.
		/// </summary>
		public const int IDYES = 6;
	}
}
