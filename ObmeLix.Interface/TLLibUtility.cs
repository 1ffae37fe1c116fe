/*
 * Opens the system settings window as a modal dialog for a COM caller and reports its dialog
 * result, showing any error in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using ObmeLix.Common;
using ObmeLix.License;
using ObmeLix.Setting;
using ObmeLix.UI.Main;

using System.Runtime.InteropServices;

namespace ObmeLix.Interface
{
	[Guid("A90CEADB-6EA2-4D0E-BFA4-B24A6A377345")]
	public interface ITLLibUtility
	{
		bool ShowSystemSetting(IntPtr hwnd);
	}

	[Guid("DF8D52C2-3F3A-44CF-8CB7-E50BB18D05D6")]
	[ClassInterface(ClassInterfaceType.None)]
    [ProgId("ZallevelObmeLix.Library.Utility")]
	public class TLLibUtility : ITLLibUtility
	{
		public TLLibUtility()
		{
		}

		public bool ShowSystemSetting(IntPtr hwnd)
		{
			MainWindow window = null;

			try
			{
				// The window gets no owner. hwnd is used only afterwards, when it is passed to
				// Utility.ActiveWindow in finally.
				window = new MainWindow((Window)null);
                return window.ShowDialog().GetValueOrDefault();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Message.ShowError(ex.Message);
				return false;
			}
			finally
			{
				Utility.ActiveWindow(hwnd);
			}
		}
	}
}
