/*
 * Exposes history features to COM clients through ITLLibHistory, with ITLLibHistoryEvents declared
 * as an empty event source. Each Show method opens a modal WPF window owned by the caller's window
 * handle and returns its dialog result. Any exception becomes a log entry, an error message box
 * and false. The caller's window is passed to Utility.ActiveWindow in every case. ShowHistory
 * first checks ExistIndex, which loads the settings and the history directory index.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ObmeLix.Common;
using ObmeLix.License;
using ObmeLix.Setting;
using ObmeLix.UI.Directory;
using ObmeLix.UI.History;
using ObmeLix.Core.Manager;
using ObmeLix.Core.Database;
using System.Runtime.InteropServices;

namespace ObmeLix.Interface
{
	[Guid("DF6F164B-8105-4DD2-B70B-A2564C8C7008")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ITLLibHistoryEvents
	{
	}

	[Guid("8A29D081-FCF7-436B-BA1F-02028DE46446")]
	public interface ITLLibHistory
	{
		bool ShowHistory(IntPtr hwnd, string path);
		bool ShowDirectory(IntPtr hwnd, string dirpath);
		bool ExistIndex(string filepath);
		bool ShowAllHistory(IntPtr hwnd);
	}

	[Guid("48EA35C8-05D9-4A9C-9A9F-C86C1F0BB3D3")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(ITLLibHistoryEvents))]
    [ProgId("ZallevelObmeLix.Library.History")]
	public class TLLibHistory : ITLLibHistory
	{
		public TLLibHistory()
		{
		}

		public bool ShowHistory(IntPtr hwnd, string path)
		{
			UI.History.HistoryWindow window = null;

			try
			{
                // Files outside the history index are refused with an error message before any
                // window is created.
                if (this.ExistIndex(path) == false)
                {
                    Message.ShowError("履歴管理されていないファイルです。");
                    return false;
                }

                window = new UI.History.HistoryWindow(hwnd, path);
                TLLicense.Startup(window, new[] { ProductType.eMutex });

                // ShowDialog returns a nullable bool, so a dialog closed without a result counts
                // as false.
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

		public bool ShowDirectory(IntPtr hwnd, string dirpath)
		{
			UI.Directory.HistoryDirectoryWindow window = null;

			try
			{
				// Unlike ShowHistory, no index check and no license startup run before this window
				// is shown.
				window = new UI.Directory.HistoryDirectoryWindow(hwnd, dirpath);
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

		public bool ExistIndex(string filepath)
		{
			try
			{
                if (TLSetting.Load() == false)
                    return false;

                // The && means Exists is only asked after the index has loaded. A failed load or a
                // thrown exception gives false, which is logged but not shown to the user.
                return TLSetting.HistoryDir.Load() && TLSetting.HistoryDir.Exists(filepath);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return false;
			}
		}

		public bool ShowAllHistory(IntPtr hwnd)
		{
			try
			{
				var window = new AllHistoryWindow(hwnd, typeof(Core.Database.History));
				return window.ShowDialog() ?? false;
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
