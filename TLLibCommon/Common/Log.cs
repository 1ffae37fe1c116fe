/*
 * Writes diagnostic text to one log file in the user's temp folder and catches otherwise unhandled
 * exceptions so they get logged. The static constructor, which runs the first time Log is used,
 * hooks the AppDomain and TaskScheduler exception events. WPF applications attach
 * Application_DispatcherUnhandledException themselves. WriteLine wraps the text with a version and
 * time header and the current stack, and WriteLine2 appends it to the file. The shared IsLogging
 * flag makes the handlers skip logging while a write is in progress on any thread. All errors
 * during logging are swallowed.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ObmeLix.Common
{
	/// <summary>
	/// ログ機能を提供するクラスです。
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		static Log()
		{
			// Subscribed with an empty handler, so first-chance exceptions are not logged.
			AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
			//■未処理の例外イベントハンドラの登録
			TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

		/// <summary>
		/// FirstChanceExceptionイベントハンドラ
		/// </summary>
		private static void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
		{
		}

		/// <summary>
		/// TaskSchedulerの 未処理例外ハンドラ
		/// </summary>
		private static void TaskScheduler_UnobservedTaskException(object sender,UnobservedTaskExceptionEventArgs e)
		{
			if (IsLogging == false)
			{
				WriteLine(e.Exception);
			}
			// Marks the exception as observed so that the runtime's unobserved-task policy does
			// not escalate it.
			e.SetObserved();
		}

		/// <summary>
		/// CurrentDomain UnhandledExceptionイベントハンドラ
		/// </summary>
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if (IsLogging == false)
			{
				// ExceptionObject may not be an Exception; it then becomes null and only the
				// header and stack are written.
				WriteLine(e.ExceptionObject as Exception);
			}
		}

		/// <summary>
		/// アプリ用の例外ハンドラ
		/// </summary>
		/// <param name="sender">送信元</param>
		/// <param name="e">例外情報</param>
		public static void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			if (IsLogging == false)
			{
				WriteLine(e.Exception);
			}
			// Marking the exception handled keeps the dispatcher and the application running, and
			// the message is shown to the user instead.
			e.Handled = true;
			Message.ShowError(e.Exception.Message);
		}

		/// <summary>
		/// ログを出力します。
		/// </summary>
		/// <param name="ex">Exceptionクラス</param>
		public static void WriteLine(Exception ex)
		{
			WriteLine((ex !=null)? ex.ToString(): null);
		}

		/// <summary>
		/// ログを出力します。
		/// </summary>
		/// <param name="logtext">ログ出力</param>
		public static void WriteLine(string logtext)
		{
			try
			{
				IsLogging = true;
				//■書込文字列を生成する
				var exceptionlog = string.Empty;
				exceptionlog += string.Format("[{0} - {1}]", Utility.ApplicationVersion, DateTime.Now.ToString(Const.DateFormat));
				exceptionlog += string.Format("{0}<Exception>{0}{1}", Environment.NewLine, logtext ?? string.Empty);
				// Environment.StackTrace is the stack of the logging call itself, not the
				// exception's; the exception's own stack is already part of ex.ToString().
				exceptionlog += string.Format("{0}<StackTrace>{0}{1}", Environment.NewLine, Environment.StackTrace);
				WriteLine2(exceptionlog);
			}
			catch
			{
				return;
			}
			finally
			{
				IsLogging = false;
			}
		}

		/// <summary>
		/// ログを出力します。
		/// </summary>
		/// <param name="writetext">ログ出力</param>
		public static void WriteLine2(string writetext)
		{
			try
			{
				IsLogging = true;
				//■管理ファイル名
				if (string.IsNullOrEmpty(FilePath))
				{
					// Computed once and then reused: "SearchManager_" plus the file name of the
					// running executable, without its extension, in the temp folder. A FilePath
					// set before the first write is kept.
					string logname = string.Format("SearchManager_{0}.log",PathIO.GetFileTitle(Process.GetCurrentProcess().MainModule.FileName));
					FilePath = PathIO.CombinePath(Path.GetTempPath(), logname);
				}

				long filesize = 0;
				// When the file already exceeds MaxSize it is opened with Truncate, which empties
				// it before this entry is written, so the log starts over rather than rotating.
				FileMode writemode = (PathIO.GetFileSize(FilePath, out filesize) && filesize > Log.MaxSize) ? FileMode.Truncate : FileMode.Append;
				//■書込を行う
				using (FileStream fs = new FileStream(FilePath, writemode, FileAccess.Write, FileShare.ReadWrite))
				{
					using (StreamWriter sw = new StreamWriter(fs))
					{
						using (TextWriter tw = TextWriter.Synchronized(sw))
						{
							tw.WriteLine(writetext);
							//■フラッシュ
							tw.Flush();
						}
					}
					fs.Close();
				}
			}
			catch
			{
				//■Eventlogを書いてもあまり意味がない
			}
			finally
			{
				IsLogging = false;
			}
		}

		/// <summary>
		/// 現在使用しているログファイルのパスを表します。
		/// </summary>
		public static string FilePath = string.Empty;

		/// <summary>
		/// ログファイルの最大サイズ（byte)
		/// </summary>
		public const long MaxSize = 1024 * 1024 * 100;// 100MB

		/// <summary>
		/// ログフラグ（readonlyじゃないので注意。
		/// </summary>
		static volatile bool IsLogging;
	}
}
