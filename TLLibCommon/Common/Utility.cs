/*
 * Collects static helpers used across the programs: version comparison, waits that keep the
 * calling thread's UI messages flowing, starting and killing sibling executables from the install
 * folder, window activation and cursor handling through Win32 and WPF, image loading, AES string
 * encryption, and parsing of numbers, dates, file sizes and search text. Most public methods catch
 * their own exceptions, write them with Log.WriteLine and return a failure value, and many also
 * put the message in Error.Message for the caller to show. Every Start method goes through
 * StartProgram, and those that wait for the child use WaitEvents so the caller's window keeps
 * responding meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;

namespace ObmeLix.Common
{
	/// <summary>
	/// 汎用的な処理を提供するクラスです。
	/// </summary>
	public static class Utility
	{
		#region Win32

		/// <summary>
		/// Native user32 calls used by ActiveWindow to restore and raise a window, and by
		/// SetEnableCloseButton to change the Close item of the system menu.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hwnd);

		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hwnd, int cmdshow);

		[DllImport("user32.dll")]
		private static extern bool IsIconic(IntPtr hwnd);

		[DllImport("user32.dll")]
		private static extern bool IsWindow(IntPtr hwnd);

		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hwnd, bool revert);

		[DllImport("user32.dll")]
		private static extern int EnableMenuItem(IntPtr hmenu, uint item, uint enable);

		/// <summary>
		/// SW_RESTORE is the ShowWindow command that brings a minimized window back to its normal
		/// size.
		/// </summary>
		private const int SW_RESTORE = 9;
		/// <summary>
		/// SC_CLOSE is the system-menu command id for Close; MF_BYCOMMAND makes EnableMenuItem
		/// select the item by that id, and the enable flags are combined with it.
		/// </summary>
		private const uint SC_CLOSE = 0xF060;
		private const uint MF_BYCOMMAND = 0x0000;
		private const uint MF_ENABLED = 0x0000;
		private const uint MF_GRAYED = 0x0001;
		private const uint MF_DISABLED = 0x0002;

		#endregion

		#region 定数

		/// <summary> 製品名 </summary>
		private const string ApplicationTitle = "SearchManager Pro2";

		/// <summary> WaitEventsのポーリング間隔(ms) </summary>
		private const int WaitInterval = 100;

		/// <summary> TryEventsの最大試行回数 </summary>
		private const int TryEventsMaxCount = 10;

		/// <summary> KillApplicationで終了を待つ時間(ms) </summary>
		private const int KillWaitTime = 5000;

		/// <summary> 既定画像のリソースURI </summary>
		private const string DefaultImageUri = "pack://application:,,,/VelvaNia;component/Resource/{0}/{1}.png";

		/// <summary>
		/// Bare file names of sibling executables; StartProgram looks each one up in the folder of
		/// this assembly.
		/// </summary>
		private const string IndexerFileName = "TLIndexer.exe";
		private const string SearchFileName = "TLSearch.exe";
		private const string MutexFileName = "TLMutex.exe";
		private const string HistoryFileName = "TLHistory.exe";
		private const string StartupFileName = "TLStartup.exe";
		private const string RegisterFileName = "TLRegister.exe";
		private const string ActivationFileName = "TLActivation.exe";

		#endregion

		#region アプリケーション情報

		/// <summary>
		/// 実行中のプログラムのバージョン("1.3.1.0"の形式)を表します。
		/// エントリアセンブリが無い場合はこのアセンブリのバージョンです。
		/// </summary>
		public static string ApplicationVersion
		{
			get
			{
				try
				{
					// Falls back to this assembly when there is no entry assembly, as when the
					// code is loaded by a native host process.
					var assembly = Assembly.GetEntryAssembly() ?? typeof(Utility).Assembly;
					return assembly.GetName().Version.ToString();
				}
				catch
				{
					// Log.WriteLine reads this property, so a failure here is not logged.
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// メッセージボックス等に表示するアプリケーションのタイトルを取得します。
		/// </summary>
		/// <returns>タイトル</returns>
		public static string GetApplicationTitle()
		{
			return ApplicationTitle;
		}

		/// <summary>
		/// バージョン文字列("1.3.1.0"の形式)を比較します。
		/// 空や数値でない部分は0として扱います。
		/// </summary>
		/// <param name="v1">バージョン1</param>
		/// <param name="v2">バージョン2</param>
		/// <returns>v1が小さければ負、等しければ0、大きければ正</returns>
		public static int CompareVersion(string v1, string v2)
		{
			var parts1 = (v1 ?? string.Empty).Split('.');
			var parts2 = (v2 ?? string.Empty).Split('.');
			var count = Math.Max(parts1.Length, parts2.Length);
			for (int i = 0; i < count; i++)
			{
				int n1 = 0;
				int n2 = 0;
				// A failed TryParse leaves the part at 0, so "1.x" equals "1.0".
				if (i < parts1.Length) int.TryParse(parts1[i], out n1);
				if (i < parts2.Length) int.TryParse(parts2[i], out n2);
				if (n1 != n2)
				{
					return n1.CompareTo(n2);
				}
			}
			return 0;
		}

		#endregion

		#region 待機

		/// <summary>
		/// 指定時間待機します。
		/// </summary>
		/// <param name="milliseconds">待機時間(ms)</param>
		public static void Sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}

		/// <summary>
		/// 条件がTrueの間、待機します。
		/// 呼び出し元のスレッドにDispatcherがあれば、待機中もそのキューを処理します(WinFormsのスレッドならそのメッセージを処理します)。
		/// </summary>
		/// <param name="condition">待機を続ける条件</param>
		/// <param name="timeoutSeconds">タイムアウト(秒)。-1はタイムアウトなし</param>
		/// <returns>条件がFalseになればTrue、タイムアウトまたはエラーならFalse</returns>
		public static bool WaitEvents(Func<bool> condition, int timeoutSeconds = -1)
		{
			try
			{
				// The condition is tested before each pass, so a condition that is already false
				// returns true at once without pumping anything.
				var watch = Stopwatch.StartNew();
				while (condition())
				{
					// The timeout is checked only between polls, so a wait can run past it by one
					// pump plus the sleep; a timeout of 0 returns false on the first pass if the
					// condition holds.
					if (timeoutSeconds >= 0 && watch.Elapsed.TotalSeconds >= timeoutSeconds)
					{
						return false;
					}
					try
					{
						// Errors from pumping are logged and the wait goes on, whereas an
						// exception from the condition ends the wait with false.
						DoDispatcherEvents();
					}
					catch (Exception ex)
					{
						Log.WriteLine(ex.ToString());
					}
					// Messages are pumped once per 100 ms poll rather than continuously.
					Thread.Sleep(WaitInterval);
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 再試行条件がTrueの間、処理を繰り返します(最大TryEventsMaxCount回)。
		/// </summary>
		/// <param name="action">処理。失敗した場合はFalseを返す</param>
		/// <param name="retryCondition">処理が必要な間Trueを返す条件</param>
		/// <returns>条件がFalseになればTrue、処理の失敗または回数超過ならFalse</returns>
		public static bool TryEvents(Func<bool> action, Func<bool> retryCondition)
		{
			try
			{
				// The condition is rechecked before each attempt, and the count stops a retry that
				// never succeeds: the action runs at most 10 times, and if the condition still
				// holds at the 11th check the result is false. If the condition is false at the
				// start, the action never runs and the result is true.
				for (int count = 0; retryCondition(); count++)
				{
					if (count >= TryEventsMaxCount || action() == false)
					{
						return false;
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 呼び出し元スレッドのDispatcherに溜まっている処理を実行します。
		/// </summary>
		private static void DoDispatcherEvents()
		{
			// On a WinForms thread, such as the SOLIDWORKS add-in's, its messages are processed.
			if (SynchronizationContext.Current is System.Windows.Forms.WindowsFormsSynchronizationContext)
			{
				System.Windows.Forms.Application.DoEvents();
				return;
			}
			// FromThread gives null on a thread with no WPF dispatcher, and then there is nothing
			// to pump.
			var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
			if (dispatcher == null) return;

			// A nested frame is pushed, and a Background-priority callback is queued to end it;
			// since Background runs after higher priorities, the work already queued above it is
			// processed before PushFrame returns.
			var frame = new DispatcherFrame();
			dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
			Dispatcher.PushFrame(frame);
		}

		/// <summary>
		/// DoDispatcherEventsのフレームを終了します。
		/// </summary>
		/// <param name="frame">DispatcherFrame</param>
		/// <returns>null</returns>
		private static object ExitFrame(object frame)
		{
			((DispatcherFrame)frame).Continue = false;
			return null;
		}

		#endregion

		#region プロセス

		/// <summary>
		/// ファイルを関連付けられたアプリケーションで開きます。
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <returns>成功すればTrue</returns>
		public static bool OpenApplication(string path)
		{
			try
			{
				// Shell execution opens the file with its associated program. The returned
				// Process, which can be null when the shell hands the file to a running instance,
				// is disposed at once because nothing waits on it.
				using (Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }))
				{
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// エクスプローラーでフォルダを開きます。ファイルを指定した場合はそのファイルを選択して開きます。
		/// </summary>
		/// <param name="path">フォルダまたはファイルのパス</param>
		public static void OpenFolder(string path)
		{
			try
			{
				// An existing file is passed with /select, so Explorer opens its folder with the
				// file highlighted; any other path is passed quoted as a folder. Failures are
				// logged but not put in Error.Message.
				var args = PathIO.ExistsFile(path) ? string.Format("/select,\"{0}\"", path) : string.Format("\"{0}\"", path);
				using (Process.Start("explorer.exe", args))
				{
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// 指定した名前のプロセスを終了します。現在のプロセスは対象外です。
		/// </summary>
		/// <param name="name">プロセス名(拡張子".exe"は有っても無くても可)</param>
		public static void KillApplication(string name)
		{
			try
			{
				// GetProcessesByName takes names without an extension, so a trailing ".exe" is
				// cut; for example, "TLSearch.exe" becomes "TLSearch".
				if (string.IsNullOrEmpty(name)) return;
				if (name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
				{
					name = name.Substring(0, name.Length - 4);
				}

				// The current process id is read once, so that a program killing others of its own
				// name skips itself.
				int currentid;
				using (var current = Process.GetCurrentProcess())
				{
					currentid = current.Id;
				}

				foreach (var process in Process.GetProcessesByName(name))
				{
					// Every Process returned is disposed, including the current one that is
					// skipped.
					using (process)
					{
						if (process.Id == currentid) continue;
						// A failure on one process is logged and the loop moves on; after each
						// kill it waits up to 5 seconds for that process to exit.
						try
						{
							process.Kill();
							process.WaitForExit(KillWaitTime);
						}
						catch (Exception ex)
						{
							Log.WriteLine(ex.ToString());
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// インデクサー(TLIndexer.exe)を起動します。
		/// </summary>
		/// <param name="cmd">インデクサーへのコマンド</param>
		/// <param name="wait">終了を待つか</param>
		public static void StartIndexer(IndexerCommand cmd, bool wait)
		{
			// cmd.Text() supplies the command line. With wait, the caller keeps pumping messages
			// until the indexer exits, with no timeout; a failed start returns quietly, and
			// StartProgram has already set Error.Message.
			using (var process = StartProgram(IndexerFileName, cmd.Text()))
			{
				if (process != null && wait)
				{
					WaitEvents(() => !process.HasExited);
				}
			}
		}

		/// <summary>
		/// 検索バー(TLSearch.exe)を起動します。
		/// </summary>
		/// <param name="args">引数</param>
		/// <returns>起動できればTrue</returns>
		public static bool StartSearch(string args)
		{
			// Returns as soon as the process starts; disposing the Process object releases only
			// the handle, and the program keeps running. StartMutex, StartHistory and StartStartup
			// follow the same pattern.
			using (var process = StartProgram(SearchFileName, args))
			{
				return process != null;
			}
		}

		/// <summary>
		/// ファイル管理(TLMutex.exe)を起動します。
		/// </summary>
		/// <returns>起動できればTrue</returns>
		public static bool StartMutex()
		{
			using (var process = StartProgram(MutexFileName, string.Empty))
			{
				return process != null;
			}
		}

		/// <summary>
		/// 履歴(TLHistory.exe)を起動します。
		/// </summary>
		/// <returns>起動できればTrue</returns>
		public static bool StartHistory()
		{
			using (var process = StartProgram(HistoryFileName, string.Empty))
			{
				return process != null;
			}
		}

		/// <summary>
		/// 常駐プログラム(TLStartup.exe)を起動します。
		/// </summary>
		public static void StartStartup()
		{
			using (StartProgram(StartupFileName, string.Empty))
			{
			}
		}

		/// <summary>
		/// SOLIDWORKSユーザー定義プロパティのレジストリ登録(TLRegister.exe)を管理者として実行し、終了を待ちます。
		/// </summary>
		/// <param name="register">Trueなら登録(/RegSWShellEx)、Falseなら登録解除(/UnregSWShellEx)</param>
		/// <returns>登録処理が成功すればTrue</returns>
		public static bool StartSWShellEx(bool register)
		{
			// Const.RUNADMIN is passed as the verb, which makes StartProgram start the program
			// through the shell.
			using (var process = StartProgram(RegisterFileName, register ? Const.REG_SWSHELLEX : Const.UNREG_SWSHELLEX, Const.RUNADMIN))
			{
				if (process == null) return false;
				// Waits with no timeout while pumping the caller's messages. ExitCode is read only
				// after exit, and any value other than Const.EXTERN_TRUE counts as failure.
				WaitEvents(() => !process.HasExited);
				if (process.ExitCode != Const.EXTERN_TRUE)
				{
					Log.WriteLine(string.Format("{0} {1} : ExitCode={2}", RegisterFileName, register ? Const.REG_SWSHELLEX : Const.UNREG_SWSHELLEX, process.ExitCode));
					Error.Message = "ユーザー定義プロパティの登録に失敗しました。";
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// アクティベーションプログラム(TLActivation.exe)を起動し、終了を待ってから呼び出し元のウィンドウをアクティブにします。
		/// </summary>
		/// <param name="hwnd">呼び出し元のウィンドウハンドル</param>
		/// <param name="args">引数</param>
		/// <returns>起動できればTrue</returns>
		public static bool StartActivation(IntPtr hwnd, string args)
		{
			// If the start fails, the method returns false and the caller's window is not
			// reactivated; otherwise reactivation follows only after the child exits and its
			// Process is disposed.
			using (var process = StartProgram(ActivationFileName, args))
			{
				if (process == null) return false;
				WaitEvents(() => !process.HasExited);
			}
			ActiveWindow(hwnd);
			return true;
		}

		/// <summary>
		/// インストールフォルダのプログラムを起動します。
		/// </summary>
		/// <param name="filename">プログラムのファイル名</param>
		/// <param name="args">引数</param>
		/// <param name="verb">動詞(管理者として実行する場合は"RunAs")</param>
		/// <returns>起動したプロセス。失敗した場合はnull</returns>
		private static Process StartProgram(string filename, string args, string verb = null)
		{
			try
			{
				// The install folder is the folder of this library's assembly rather than the
				// entry program's, so sibling executables are found even when another host loads
				// this code.
				var installdir = PathIO.GetParentPath(typeof(Utility).Assembly.Location);
				var path = PathIO.CombinePath(installdir, filename);
				if (!PathIO.ExistsFile(path))
				{
					Log.WriteLine(string.Format("{0} not found.", path));
					Error.Message = string.Format("{0} が見つかりません。", path);
					return null;
				}

				// The shell is needed only for a verb such as "RunAs".
				var info = new ProcessStartInfo(path, args ?? string.Empty)
				{
					UseShellExecute = !string.IsNullOrEmpty(verb),
					WorkingDirectory = installdir,
				};
				// Verb has effect only with shell execution, which is why UseShellExecute and Verb
				// hinge on the same check.
				if (!string.IsNullOrEmpty(verb))
				{
					info.Verb = verb;
				}

				// Process.Start can return null without throwing when no new process is created;
				// that case is reported like a failure, and the null is returned.
				var process = Process.Start(info);
				if (process == null)
				{
					Log.WriteLine(string.Format("{0} was not started.", path));
					Error.Message = string.Format("{0} を起動できませんでした。", path);
				}
				return process;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Windowsエラー報告のダイアログ表示を切り替えます。
		/// </summary>
		/// <param name="enable">Trueで表示、Falseで非表示</param>
		public static void EnableWindowsErrorReporting(bool enable)
		{
			try
			{
				// CreateSubKey opens the per-user key, creating it if absent. DontShowUI is
				// written as a DWORD, 1 to hide the error dialog and 0 to show it, for the current
				// user only.
				using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\Windows Error Reporting"))
				{
					key?.SetValue("DontShowUI", enable ? 0 : 1, RegistryValueKind.DWord);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		#endregion

		#region ウィンドウ

		/// <summary>
		/// ウィンドウをアクティブにします。最小化されている場合は元に戻します。
		/// </summary>
		/// <param name="hwnd">ウィンドウハンドル</param>
		public static void ActiveWindow(IntPtr hwnd)
		{
			try
			{
				// A zero handle, or one that no longer names a window, is ignored. A minimized
				// window is restored first so that it is shown and not just activated.
				if (hwnd == IntPtr.Zero || !IsWindow(hwnd)) return;
				if (IsIconic(hwnd))
				{
					ShowWindow(hwnd, SW_RESTORE);
				}
				SetForegroundWindow(hwnd);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// コントロールを含むウィンドウを取得します。他のスレッドからも呼び出せます。
		/// </summary>
		/// <param name="uictrl">コントロール</param>
		/// <returns>ウィンドウ。見つからない場合はnull</returns>
		public static Window GetWindow(DependencyObject uictrl)
		{
			try
			{
				if (uictrl == null) return null;
				// An object with no dispatcher, such as a frozen Freezable, can be queried from
				// any thread. Otherwise Invoke runs the lookup on the owner thread and blocks the
				// caller until it finishes; if the caller is already on that thread, the lookup
				// runs inline.
				if (uictrl.Dispatcher == null) return Window.GetWindow(uictrl);
				return uictrl.Dispatcher.Invoke(() => Window.GetWindow(uictrl));
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
		}

		/// <summary>
		/// コントロールを含むウィンドウのハンドルを取得します。
		/// </summary>
		/// <param name="uictrl">コントロール</param>
		/// <returns>ウィンドウハンドル。見つからない場合はIntPtr.Zero</returns>
		public static IntPtr GetWindowHandle(DependencyObject uictrl)
		{
			try
			{
				var window = GetWindow(uictrl);
				if (window == null) return IntPtr.Zero;
				// The handle is read on the window's own thread; it stays IntPtr.Zero until the
				// window's native handle has been created.
				return window.Dispatcher.Invoke(() => new WindowInteropHelper(window).Handle);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return IntPtr.Zero;
			}
		}

		/// <summary>
		/// マウスカーソルを設定します。
		/// </summary>
		/// <param name="uictrl">コントロール(そのスレッドで設定します)。nullなら呼び出し元のスレッド</param>
		/// <param name="cursor">カーソル。nullで元に戻す</param>
		public static void SetCursor(DependencyObject uictrl, Cursor cursor)
		{
			try
			{
				// Mouse.OverrideCursor applies to the thread that sets it, so the value is set on
				// the control's thread. With no control it applies to the calling thread, and a
				// null cursor removes the override.
				if (uictrl?.Dispatcher != null)
				{
					uictrl.Dispatcher.Invoke(() => { Mouse.OverrideCursor = cursor; });
				}
				else
				{
					Mouse.OverrideCursor = cursor;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// ウィンドウの閉じるボタンの有効・無効を切り替えます。
		/// </summary>
		/// <param name="window">ウィンドウ</param>
		/// <param name="enable">Trueで有効、Falseで無効</param>
		public static void SetEnableCloseButton(Window window, bool enable)
		{
			try
			{
				// Nothing happens before the window has a native handle, so the call has effect
				// only once the window is created.
				if (window == null) return;
				var hwnd = new WindowInteropHelper(window).Handle;
				if (hwnd == IntPtr.Zero) return;
				// Passing false returns the window's current system menu instead of resetting it
				// to the default.
				var hmenu = GetSystemMenu(hwnd, false);
				if (hmenu == IntPtr.Zero) return;
				// Disabling both grays and disables the Close command, which also turns off the
				// title-bar close button; enabling clears both flags because MF_ENABLED is 0.
				EnableMenuItem(hmenu, SC_CLOSE, MF_BYCOMMAND | (enable ? MF_ENABLED : (MF_GRAYED | MF_DISABLED)));
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
			}
		}

		#endregion

		#region 画像

		/// <summary>
		/// URIから画像を読み込みます。読み込んだ画像はFreezeされ、他のスレッドからも使えます。
		/// </summary>
		/// <param name="uri">画像のURI</param>
		/// <returns>画像。失敗した場合はnull</returns>
		public static BitmapSource CreateBitmapSource(Uri uri)
		{
			try
			{
				// OnLoad reads the whole image during EndInit, so no file or stream stays open
				// afterwards; any error while loading is logged and gives null.
				var image = new BitmapImage();
				image.BeginInit();
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.UriSource = uri;
				image.EndInit();
				image.Freeze();
				return image;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
		}

		/// <summary>
		/// リソースの既定画像を取得します。
		/// </summary>
		/// <param name="name">画像名(拡張子なし)</param>
		/// <param name="size">サイズ("16"、"48"など。リソースのフォルダ名)</param>
		/// <returns>画像。失敗した場合はnull</returns>
		public static BitmapSource GetDefaultImage(string name, string size)
		{
			// size fills the folder and name fills the file name of the pack URI; for example,
			// name "x" with size "16" gives .../Resource/16/x.png.
			return CreateBitmapSource(new Uri(string.Format(DefaultImageUri, size, name), UriKind.Absolute));
		}

		/// <summary>
		/// 画像のピクセルをコピーします。
		/// </summary>
		/// <param name="source">画像</param>
		/// <param name="pixels">コピー先</param>
		/// <param name="stride">1行のバイト数</param>
		/// <param name="offset">コピー先の開始位置</param>
		/// <returns>成功すればTrue</returns>
		public static bool CopyPixels(BitmapSource source, byte[] pixels, int stride, int offset)
		{
			try
			{
				// stride must cover one row of pixels, and the array must hold the whole image
				// from offset; otherwise CopyPixels throws, which is logged and returns false.
				source.CopyPixels(pixels, stride, offset);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// ファイルに関連付けられたアイコンを取得します。取得した画像はFreezeされ、他のスレッドからも使えます。
		/// </summary>
		/// <param name="path">ファイルパス</param>
		/// <param name="mode">表示モード(未使用)</param>
		/// <param name="size">アイコンのサイズ(px)</param>
		/// <param name="flag">未使用</param>
		/// <returns>アイコン。ファイルが無い場合や失敗した場合はnull</returns>
		public static BitmapSource GetFileIcon(string path, DisplayMode mode, int size, bool flag)
		{
			try
			{
				// The bitmap is created and frozen inside the using block, while the icon handle
				// is still valid; CreateBitmapSourceFromHIcon scales it to size by size pixels.
				if (!PathIO.ExistsFile(path)) return null;
				using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
				{
					if (icon == null) return null;
					var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size, size));
					source.Freeze();
					return source;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return null;
			}
		}

		#endregion

		#region 暗号化

		/// <summary>
		/// 文字列をAES(256bit)で暗号化します。鍵は指定したバイト列のSHA256ハッシュです。
		/// 結果の先頭16バイトはIVです。
		/// </summary>
		/// <param name="text">文字列</param>
		/// <param name="key">鍵(空でも可)</param>
		/// <returns>暗号化したデータ。失敗した場合はnull</returns>
		public static byte[] EncryptString(string text, byte[] key)
		{
			try
			{
				// A fresh random IV is made on each call, so encrypting the same text twice gives
				// different bytes. With PKCS7 the ciphertext fills whole 16-byte blocks: 5 bytes
				// of UTF-8 become 16, plus the 16-byte IV in front, for 32 bytes in all.
				using (var aes = CreateAes(key))
				{
					aes.GenerateIV();
					using (var encryptor = aes.CreateEncryptor())
					{
						var plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
						var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
						var data = new byte[aes.IV.Length + cipher.Length];
						Buffer.BlockCopy(aes.IV, 0, data, 0, aes.IV.Length);
						Buffer.BlockCopy(cipher, 0, data, aes.IV.Length, cipher.Length);
						return data;
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// EncryptStringで暗号化したデータを復号化します。
		/// </summary>
		/// <param name="data">暗号化したデータ</param>
		/// <param name="key">鍵(暗号化と同じもの)</param>
		/// <returns>文字列。データが空、鍵が違う、データが壊れている場合は空文字</returns>
		public static string DecryptString(byte[] data, byte[] key)
		{
			try
			{
				// Data no longer than one block cannot hold both an IV and ciphertext; with a
				// 16-byte block, 16 bytes of data are rejected.
				if (data == null || data.Length == 0) return string.Empty;
				using (var aes = CreateAes(key))
				{
					// The IV length is the block size in bytes, 128 / 8 = 16, which matches what
					// EncryptString writes in front.
					var ivlength = aes.BlockSize / 8;
					if (data.Length <= ivlength)
					{
						Log.WriteLine("DecryptString: invalid data length.");
						return string.Empty;
					}
					var iv = new byte[ivlength];
					Buffer.BlockCopy(data, 0, iv, 0, ivlength);
					aes.IV = iv;
					using (var decryptor = aes.CreateDecryptor())
					{
						// A wrong key or damaged data mostly fails the PKCS7 padding check and
						// throws, which returns an empty string; if the padding happens to pass,
						// the bytes decode as unreadable text instead.
						var plain = decryptor.TransformFinalBlock(data, ivlength, data.Length - ivlength);
						return Encoding.UTF8.GetString(plain);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return string.Empty;
			}
		}

		/// <summary>
		/// 鍵を設定したAESを作成します。
		/// </summary>
		/// <param name="key">鍵の元になるバイト列</param>
		/// <returns>AES</returns>
		private static Aes CreateAes(byte[] key)
		{
			// The key is always a SHA256 hash, so any input length, with null taken as an empty
			// array, yields the 32 bytes that AES-256 needs. Encryption and decryption match only
			// when both pass the same bytes. The caller owns the returned Aes and must dispose it.
			var aes = Aes.Create();
			aes.KeySize = 256;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			using (var sha = SHA256.Create())
			{
				aes.Key = sha.ComputeHash(key ?? new byte[0]);
			}
			return aes;
		}

		/// <summary>
		/// 文字列(UTF-8)のSHA256ハッシュを作成します。
		/// </summary>
		/// <param name="text">文字列</param>
		/// <returns>ハッシュ(32バイト)</returns>
		public static byte[] CreateSHA256Hash(string text)
		{
			using (var sha = SHA256.Create())
			{
				// Null text is hashed as the empty string; the result is always 32 bytes.
				return sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
			}
		}

		/// <summary>
		/// バイト列を16進数の文字列に変換します。
		/// </summary>
		/// <param name="data">バイト列</param>
		/// <returns>16進数の文字列。nullなら空文字</returns>
		public static string ByteToHex(byte[] data)
		{
			if (data == null) return string.Empty;
			// BitConverter gives uppercase pairs joined by dashes; for example, {0x0A, 0xFF} gives
			// "0A-FF", and removing the dashes leaves "0AFF".
			return BitConverter.ToString(data).Replace("-", string.Empty);
		}

		/// <summary>
		/// 16進数の文字列をバイト列に変換します。
		/// </summary>
		/// <param name="hex">16進数の文字列</param>
		/// <returns>バイト列。空や不正な文字列なら空の配列</returns>
		public static byte[] HexToByte(string hex)
		{
			try
			{
				if (string.IsNullOrEmpty(hex)) return new byte[0];
				// Each byte needs exactly two digits, so an odd length is rejected whole. A pair
				// that is not hex makes byte.Parse throw, which also yields an empty array.
				if (hex.Length % 2 != 0)
				{
					Log.WriteLine("HexToByte: invalid length.");
					return new byte[0];
				}
				var data = new byte[hex.Length / 2];
				for (int i = 0; i < data.Length; i++)
				{
					// For example, "0AFF" is read as the pairs "0A" and "FF", giving 10 and 255.
					data[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
				}
				return data;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return new byte[0];
			}
		}

		#endregion

		#region 値の変換

		/// <summary>
		/// オブジェクト(レジストリ値など)を整数に変換します。
		/// </summary>
		/// <param name="value">値</param>
		/// <param name="result">変換結果</param>
		/// <returns>変換できればTrue</returns>
		public static bool GetObjectValue(object value, out long result)
		{
			result = 0;
			try
			{
				// Strings go through long.TryParse in the current culture, so "12" succeeds but
				// "1.5" fails.
				if (value is string text) return long.TryParse(text, out result);
				if (!(value is IConvertible)) return false;
				// Other convertible values, such as int, double or a numeric registry value, go
				// through Convert.ToInt64, which rounds halves to even (2.5 becomes 2). Overflow
				// or a non-numeric type throws and returns false with result left at 0; null and
				// non-convertible objects return false.
				result = Convert.ToInt64(value, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 日付の文字列("2010/1/5 9:30:15"の形式、後ろは省略可)から各値を取得します。
		/// 省略された月・日は0、時・分・秒は-1になります。
		/// </summary>
		/// <param name="text">日付の文字列</param>
		/// <param name="year">年</param>
		/// <param name="month">月</param>
		/// <param name="day">日</param>
		/// <param name="hour">時</param>
		/// <param name="minute">分</param>
		/// <param name="second">秒</param>
		/// <returns>日付として正しければTrue</returns>
		public static bool GetDateValue(string text, out int year, out int month, out int day, out int hour, out int minute, out int second)
		{
			// The outputs are preset, so omitted fields keep their markers. A false return can
			// still leave set any fields that were parsed before the failure.
			year = 0;
			month = 0;
			day = 0;
			hour = -1;
			minute = -1;
			second = -1;

			if (string.IsNullOrWhiteSpace(text)) return false;
			// Both ASCII and full-width spaces separate date from time, and runs of spaces count
			// as one, so a text with content always yields at least one part.
			var parts = text.Split(new char[] { ' ', '　' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length > 2) return false;

			// Slash and dash are both accepted; for example, "2010-1-5" gives 2010, 1 and 5.
			var dates = parts[0].Split('/', '-');
			if (dates.Length > 3) return false;
			// The year must lie from 1 to 9999, the range DateTime accepts.
			if (!int.TryParse(dates[0], out year) || year < 1 || 9999 < year) return false;
			if (dates.Length > 1 && (!int.TryParse(dates[1], out month) || month < 1 || 12 < month)) return false;
			// The day is checked against the real length of the month, so "2011/2/29" fails while
			// "2012/2/29" passes.
			if (dates.Length > 2 && (!int.TryParse(dates[2], out day) || day < 1 || DateTime.DaysInMonth(year, month) < day)) return false;

			if (parts.Length > 1)
			{
				// A time part needs a complete date before it.
				if (dates.Length < 3) return false;
				var times = parts[1].Split(':');
				if (times.Length > 3) return false;
				// Once a time part is present the hour is required; for example, "2010/1/5 9:30"
				// gives hour 9 and minute 30 and leaves second at -1.
				if (!int.TryParse(times[0], out hour) || hour < 0 || 23 < hour) return false;
				if (times.Length > 1 && (!int.TryParse(times[1], out minute) || minute < 0 || 59 < minute)) return false;
				if (times.Length > 2 && (!int.TryParse(times[2], out second) || second < 0 || 59 < second)) return false;
			}
			return true;
		}

		/// <summary>
		/// ファイルサイズの文字列("10KB"、"1.5 MB"など)をバイト数の文字列に変換します。
		/// 単位はB、KB(K)、MB(M)、GB(G)、TB(T)で、1KB=1024バイトです。単位なしはバイトです。
		/// </summary>
		/// <param name="text">ファイルサイズの文字列</param>
		/// <param name="size">バイト数の文字列</param>
		/// <returns>変換できればTrue</returns>
		public static bool ConvertFileSizeStrToNum(string text, out string size)
		{
			size = string.Empty;
			try
			{
				if (string.IsNullOrEmpty(text)) return false;
				// Commas are removed first, so "1,024" reads as 1024. The pattern accepts a
				// decimal number with an optional unit in any case, with spaces around it; for
				// example, "1.5 mb" matches 1.5 and "mb".
				var match = Regex.Match(text.Replace(",", string.Empty), @"^\s*(\d+(?:\.\d+)?)\s*(B|KB|K|MB|M|GB|G|TB|T)?\s*$", RegexOptions.IgnoreCase);
				if (!match.Success) return false;

				// decimal keeps the fraction exact until the final rounding.
				var number = decimal.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
				int power = 0;
				// No unit gives an empty group, and "B" matches no case; both leave power at 0, so
				// the number is taken as bytes.
				switch (match.Groups[2].Value.ToUpperInvariant())
				{
					case "KB":
					case "K":
						power = 1;
						break;
					case "MB":
					case "M":
						power = 2;
						break;
					case "GB":
					case "G":
						power = 3;
						break;
					case "TB":
					case "T":
						power = 4;
						break;
				}
				// Each power step multiplies by 1024; for example, 1.5 MB becomes 1.5 × 1024 ×
				// 1024 = 1572864.
				for (int i = 0; i < power; i++)
				{
					number *= 1024;
				}
				// Math.Round on a decimal rounds halves to even, so "0.5" gives 0 and "2.5" gives
				// 2. A value too large for decimal or long throws and returns false.
				size = ((long)Math.Round(number)).ToString(CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 検索文字列をAND条件とOR条件の語に分けます(ManageWordConditions.CreateWordConditionsの規則)。
		/// </summary>
		/// <param name="condition">検索文字列</param>
		/// <param name="andConditions">AND条件の語(最初の語を含む)</param>
		/// <param name="orConditions">OR条件の語</param>
		/// <returns>語が1つ以上あればTrue</returns>
		public static bool GetSearchConditionList(string condition, out List<string> andConditions, out List<string> orConditions)
		{
			andConditions = new List<string>();
			orConditions = new List<string>();
			// Both lists are created before any early return, so callers always get non-null
			// lists, even on false.
			if (string.IsNullOrEmpty(condition)) return false;

			WordCondition[] words;
			// A negative result from CreateWordConditions counts as a failure to parse the text.
			if (ManageWordConditions.CreateWordConditions(condition, out words) < 0) return false;

			foreach (var word in words)
			{
				// Empty keywords are skipped, and every word not marked eOr goes to the AND list.
				if (string.IsNullOrEmpty(word.Keyword)) continue;
				if (word.Condition == eCondition.eOr)
				{
					orConditions.Add(word.Keyword);
				}
				else
				{
					andConditions.Add(word.Keyword);
				}
			}
			return andConditions.Count + orConditions.Count > 0;
		}

		/// <summary>
		/// プロパティの検索情報フラグを取得します(ObmeLix.Wrapper.Utility.GetColumnIndexTypeを呼び出します)。
		/// </summary>
		/// <param name="desc">プロパティの説明</param>
		/// <returns>検索情報フラグ</returns>
		public static PROPDESC_SEARCHINFO_FLAGS GetColumnIndexType(IPropertyDescription desc)
		{
			return ObmeLix.Wrapper.Utility.GetColumnIndexType(desc);
		}

		#endregion
	}
}
