using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ObmeLix.Common
{
	/// <summary>
	/// FTPパス関連のクラスです。
	/// </summary>
	public static class FTPIO
	{

		/// <summary>
		/// Read by GetFtpWebRequest when each request is created, so a change affects only requests
		/// made afterwards. Both flags are false until Initialize runs.
		/// </summary>
		public static bool KeepAlive;
		public static bool UsePassive;

		/// <summary>
		/// パスがFTPであるかに判定します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>FTPパスならTrue</returns>
		public static bool IsFTPPath(string path)
		{
			if (string.IsNullOrEmpty(path)) return false;
			return path.StartsWith(@"ftp://", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// FTPのパスが等しいかチェック
		/// </summary>
		/// <param name="path1"></param>
		/// <param name="path2"></param>
		/// <returns></returns>
		public static bool Equal(string path1, string path2)
		{
			try
			{
				if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2)) return false;
				return string.Compare(AddLastSeparator(GetFtpUri(path1)), AddLastSeparator(GetFtpUri(path2)), true) == 0;
			}
			catch(Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// パスを結合します。
		/// </summary>
		/// <param name="path1">パス1</param>
		/// <param name="path2">パス2</param>
		/// <returns>結合されたパス</returns>
		public static string CombinePath(string path1, string path2)
		{
			path1 = path1.TrimEnd(new char[] { '/', '\\' });
			path2 = path2.TrimStart(new char[] { '/', '\\' });
			return string.Format("{0}/{1}", path1, path2);
		}

		/// <summary>
		/// 末尾にスラッシュを追加します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>結果</returns>
		public static string AddLastSeparator(string path)
		{
			// Empty or null input gives an empty string, not "/".
			if (string.IsNullOrEmpty(path)) return string.Empty;
			if (path.EndsWith("/") == false)
			{
				path += "/";
			}
			return path;
		}

		/// <summary>
		/// ファイルの親パスを取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>親パス</returns>
		public static string GetParentPath(string path)
		{
			try
			{
				if (string.IsNullOrEmpty(path)) return string.Empty;
				if (path.EndsWith("/"))
				{
					path = path.Remove(path.Length - 1);
				}
				if (path.Contains("/"))
				{
					// At the host root the last separator is the scheme's "//": there is no parent.
					if (path.LastIndexOf("/") > 0 && path[path.LastIndexOf("/") - 1] == '/') return string.Empty;
					path = path.Remove(path.LastIndexOf("/"));
				}
				// A path without any '/' is returned unchanged.
				return path;
			}
			catch(Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				return string.Empty;
			}
		}

		/// <summary>
		/// 初期化します。
		/// </summary>
		/// <param name="keepalive">セッションを繋げたままにするか</param>
		/// <param name="usepassive">パッシブモードを使用するか</param>
		public static void Initialize(bool keepalive, bool usepassive)
		{
			KeepAlive = keepalive;
			UsePassive = usepassive;
		}
		/// <summary>
		/// セッションを切る前に呼び出すメソッドです。
		/// </summary>
		/// <param name="ftpdiruri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		public static void Logout(string ftpdiruri, string username, string password)
		{
			// With KeepAlive false, this listing request closes its control connection when it
			// completes. The flag stays false for later requests until Initialize sets it again.
			KeepAlive = false;
			ExistsFolder(ftpdiruri, username, password);
		}

		/// <summary>
		/// 指定したパスがファイルが存在するかを返します。
		/// </summary>
		/// <param name="ftpuri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <returns>ファイルが存在するならTrue</returns>
		public static bool ExistFile(string ftpuri, string username, string password)
		{
			try
			{
				ftpuri = GetFtpUri(ftpuri);
				// Existence is tested by starting a download and disposing the response without
				// reading the data. Any failure, not only a missing file, makes the method return
				// false.
				FtpWebRequest request = GetFtpWebRequest(ftpuri, username, password, WebRequestMethods.Ftp.DownloadFile);
				if (request == null) return false;
				using (FtpWebResponse response = request.GetResponse() as FtpWebResponse)
				{
					if (response == null) return false;
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// 指定したパスがフォルダが存在するかを返します。
		/// </summary>
		/// <param name="ftpuri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <returns>フォルダが存在するならTrue</returns>
		public static bool ExistsFolder(string ftpuri, string username, string password)
		{
			try
			{
				ftpuri = GetFtpUri(ftpuri);
				if (string.IsNullOrEmpty(ftpuri)) return false;
				// The trailing '/' makes the server list the folder's contents rather than treat
				// the path as a file.
				ftpuri = AddLastSeparator(ftpuri);
				FtpWebRequest request = GetFtpWebRequest(ftpuri, username, password, WebRequestMethods.Ftp.ListDirectory);
				if (request == null) return false;
				using (FtpWebResponse response = request.GetResponse() as FtpWebResponse)
				{
					if (response == null) return false;
					return true;
				}
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// 指定したファイルを削除します。
		/// </summary>
		/// <param name="ftpuri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <returns>成功ならTrue</returns>
		public static bool DeleteFile(string ftpuri, string username, string password)
		{
			try
			{
				ftpuri = GetFtpUri(ftpuri);
				// A file that ExistFile does not find counts as already deleted, and true is
				// returned.
				if (ExistFile(ftpuri, username, password) == false) return true;
				FtpWebRequest request = GetFtpWebRequest(ftpuri, username, password, WebRequestMethods.Ftp.DeleteFile);
				if (request == null) return false;
				using (FtpWebResponse response = request.GetResponse() as FtpWebResponse)
				{
					if (response == null) return false;
					return true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(ftpuri);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 指定したフォルダを削除します。
		/// </summary>
		/// <param name="ftpuri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <returns>成功ならTrue</returns>
		public static bool DeleteDirectory(string ftpuri, string username, string password)
		{
			try
			{
				// A folder that ExistsFolder does not find counts as already removed, and true is
				// returned.
				if (ExistsFolder(ftpuri, username, password) == false) return true;
				ftpuri = GetFtpUri(ftpuri);
				FtpWebRequest request = GetFtpWebRequest(ftpuri, username, password, WebRequestMethods.Ftp.RemoveDirectory);
				if (request == null) return false;
				using (FtpWebResponse response = request.GetResponse() as FtpWebResponse)
				{
					if (response == null) return false;
					return true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(ftpuri);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 指定したフォルダーを作成します。
		/// </summary>
		/// <param name="ftpuri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <returns>成功ならTrue</returns>
		public static bool CreateDirectory(string ftpuri, string username, string password)
		{
			try
			{
				ftpuri = GetFtpUri(ftpuri);
				if (string.IsNullOrEmpty(ftpuri)) return false;
				ftpuri = AddLastSeparator(ftpuri);
				// Recursive: missing parents are created first, from the top down. The recursion
				// stops at an existing folder or at an empty parent, which GetParentPath gives at
				// the host root.
				if (ExistsFolder(ftpuri, username, password)) return true;
				if (CreateDirectory(GetParentPath(ftpuri), username, password) == false) return false;
				FtpWebRequest request = GetFtpWebRequest(ftpuri, username, password, WebRequestMethods.Ftp.MakeDirectory);
				if (request == null) return false;
				using (FtpWebResponse response = request.GetResponse() as FtpWebResponse)
				{
					if (response == null) return false;
					return true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(ftpuri);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 指定したリクエストでファイルをダウンロードします。
		/// </summary>
		/// <param name="ftpuri">FTPファイルのURI</param>
		/// <param name="localpath">ダウンロード先パス</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功ならTrue</returns>
		public static bool DownloadFile(string ftpuri, string localpath, string username, string password, BackgroundWorker bgworker, ref long filesize)
		{
			// Data is written to this temporary path and moved over localpath only after the whole
			// file has arrived. On cancellation, failure or exception the temporary file is
			// deleted.
			string localtmppath = localpath + Const.TEMP_FILEEXT;
			try
			{
				//■ディレクトリの生成
				string dirpath = PathIO.GetParentPath(localpath);
				// The local parent folder is created before the temporary file is opened in it.
				if(Directory.Exists(dirpath) == false)
				{
					PathIO.CreateDirectory(dirpath);
				}

				//■ダウンロードファイル名を生成
				ftpuri = GetFtpUri(ftpuri);
				if (string.IsNullOrEmpty(ftpuri)) return false;
				FtpWebRequest request = GetFtpWebRequest(ftpuri, username, password, WebRequestMethods.Ftp.DownloadFile);
				if (request == null) return false;
				using (FtpWebResponse response = request.GetResponse() as FtpWebResponse)
				{
					if (response == null) return false;
					using (Stream stream = response.GetResponseStream())
					{
						using (FileStream filestream = new FileStream(localtmppath, FileMode.Create, FileAccess.Write))
						{
							long downloadedbytes = 0;
							byte[] buffer = new byte[1024 * 1024 * 1]; // 1MB
							while (true)
							{
								if (bgworker != null && bgworker.WorkerSupportsCancellation && bgworker.CancellationPending)
								{
									//■ファイルクローズ
									filestream.Close();

									//■ファイルのロールバック
									PathIO.DeleteFile(localtmppath, false);
									return false;
								}
								int read = stream.Read(buffer, 0, buffer.Length);
								if (read == 0) break;
								filestream.Write(buffer, 0, read);
								downloadedbytes += read;
								// filesize comes in as the expected size, used only for progress
								// and only when above 0. For example, 1,048,576 bytes read of
								// 4,000,000 report 1,048,576,000 / 4,000,000 = 262.
								if (bgworker != null && filesize > 0)
								{
									bgworker.ReportProgress(Convert.ToInt32((1000 * downloadedbytes) / (filesize)));
								}
							}
							// On return, filesize holds the number of bytes actually written,
							// which can differ from the value passed in.
							filesize = downloadedbytes;
						}
					}
				}
				//■正常に終了した場合は置き換え処理を実行
				if (PathIO.DeleteFile(localpath, false))
				{
					//■既存ファイルを削除します。
					//■ローカルファイルを移動
					if (PathIO.MoveFile(localtmppath, localpath, bgworker))
					{
						return true;
					}
				}

				PathIO.DeleteFile(localtmppath, false);
				return false;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(ftpuri);
				Error.Message = ex.Message;

				PathIO.DeleteFile(localtmppath, false);
				return false;
			}
		}
		/// <summary>
		/// リトライメッセージ付きでFTPからファイルをダウンロードします。
		/// </summary>
		/// <param name="window">ウィンドウ</param>
		/// <param name="ftpuri">FTPファイルのURI</param>
		/// <param name="localpath">ダウンロード先パス</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <param name="filesize">ファイルサイズ</param>
		/// <returns>成功ならTrue</returns>
		public static bool RetryDownloadFile(Window window, string ftpuri, string localpath, string username, string password, BackgroundWorker bgworker, ref long filesize)
		{
			//■FTP側に対象ファイルが存在しない場合
			if (FTPIO.ExistFile(ftpuri, username, password) == false)
			{
				Message.ShowError(window, string.Format("{0} が存在しません。",ftpuri));
				return false;
			}

			// Repeats until a download succeeds. After each failure, a pending cancellation ends
			// the loop with false and no dialog, and otherwise a false answer from ShowRetry ends
			// it.
			while (FTPIO.DownloadFile(ftpuri, localpath, username, password, bgworker, ref filesize) == false)
			{
				//キャンセルされた場合終了
				if (bgworker != null && bgworker.WorkerSupportsCancellation && bgworker.CancellationPending) { return false; }
				bool result = Message.ShowRetry(window, string.Format("{0} にファイルをダウンロードできませんでした。", localpath));
				//リトライしない場合終了
				if (result == false)
				{
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// リトライスキップメッセージ付きでFTPからファイルをダウンロードします。
		/// </summary>
		/// <param name="window">ウィンドウ</param>
		/// <param name="ftpuri">FTPファイルのURI</param>
		/// <param name="localpath">ダウンロード先パス</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功ならTrue</returns>
		public static bool RetryDownloadFile(Window window, string ftpuri, string localpath, string username, string password, BackgroundWorker bgworker, ref long filesize, out bool skipexec)
		{
			//■スキップフラグチェック
			skipexec = false;

			//■FTP側に対象ファイルが存在しない場合
			if (FTPIO.ExistFile(ftpuri, username, password) == false)
			{
				Message.ShowError(window, string.Format("{0} が存在しません。",ftpuri));
				// A missing source is treated as a skip: the error is shown, skipexec is set and
				// true is returned. Callers must read skipexec to tell a skip from a download.
				skipexec = true;
				return true;
			}

			while (FTPIO.DownloadFile(ftpuri, localpath, username, password, bgworker, ref filesize) == false)
			{
				//キャンセルされた場合終了
				if (bgworker != null && bgworker.WorkerSupportsCancellation && bgworker.CancellationPending) { return false; }
				bool? result = Message.ShowRetrySkip(window, string.Format("{0} にファイルをダウンロードできませんでした。", localpath));
				//エラーNoのみの場合
				if (result == null)
				{
					skipexec = true;
					return true;
				}
				//リトライしない場合終了
				if (result == false)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// 指定したリクエストでファイルをアップロードします。
		/// </summary>
		/// <param name="localpath">アップロード元パス</param>
		/// <param name="uploaduri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功ならTrue</returns>
		public static bool UploadFile(string localpath, string uploaduri, string username, string password, BackgroundWorker bgworker)
		{
			try
			{
				uploaduri = GetFtpUri(uploaduri);
				if (string.IsNullOrEmpty(uploaduri)) return false;
				// Missing remote parent folders are created before the upload starts.
				if (CreateDirectory(GetParentPath(uploaduri), username, password) == false) return false;
				long filesize;
				// The local size is read once, before streaming, and is used only to scale
				// progress to 0..1000.
				if (PathIO.GetFileSize(localpath, out filesize) == false) return false;
				FtpWebRequest request = GetFtpWebRequest(uploaduri, username, password, WebRequestMethods.Ftp.UploadFile);
				if (request == null) return false;
				using (Stream stream = request.GetRequestStream())
				{
					// FileShare.ReadWrite lets other processes keep the local file open for
					// writing while it is uploaded.
					using (FileStream filestream = new FileStream(localpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						long totalbytes = 0;
						byte[] buffer = new byte[1024 * 1024 * 1]; // 1MB
						while (true)
						{
							if (bgworker != null && bgworker.WorkerSupportsCancellation && bgworker.CancellationPending)
							{
								//■入出力終了                                
								filestream.Close();
								//■途中で終了しても作成されたファイルは削除しない
								return false;
							}
							int read = filestream.Read(buffer, 0, buffer.Length);
							if (read == 0) break;
							stream.Write(buffer, 0, read);
							totalbytes += read;
							if (bgworker != null && filesize > 0)
							{
								bgworker.ReportProgress(Convert.ToInt32((1000 * totalbytes) / filesize));
							}
						}
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(uploaduri);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// リトライメッセージ付きでFTPからファイルをアップロードします。
		/// </summary>
		/// <param name="window">ウィンドウ</param>
		/// <param name="localpath">アップロード元パス</param>
		/// <param name="uploaduri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功ならTrue</returns>
		public static bool RetryUploadFile(Window window, string localpath, string uploaduri, string username, string password, BackgroundWorker bgworker)
		{
			//■アップロード元が存在しないなら終了
			if (PathIO.ExistsFile(localpath) == false)
			{
				Message.ShowError(window, string.Format("{0} が存在しません。",localpath));
				return false;
			}
			//■リトライする場合はアップロード
			while (FTPIO.UploadFile(localpath, uploaduri, username, password, bgworker) == false)
			{
				//キャンセルされた場合終了
				if (bgworker != null && bgworker.WorkerSupportsCancellation && bgworker.CancellationPending) { return false; }
				bool result = Message.ShowRetry(window, string.Format("{0} にファイルをアップロードできませんでした。", uploaduri));
				//リトライしない場合終了
				if (result == false)
				{
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// リトライスキップ付きでFTPからファイルをアップロードします。
		/// </summary>
		/// <param name="window">ウィンドウ</param>
		/// <param name="localpath">ダウンロード先パス</param>
		/// <param name="uploaduri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功ならTrue</returns>
		public static bool RetryUploadFile(Window window, string localpath, string uploaduri, string username, string password, BackgroundWorker bgworker, out bool skipexec)
		{
			//■スキップフラグチェック
			skipexec = false;

			//■アップロード元が存在しないなら終了
			if (PathIO.ExistsFile(localpath) == false)
			{
				// A missing local file is treated as a skip: the error is shown, skipexec is set
				// and true is returned.
				Message.ShowError(window, string.Format("{0} が存在しません。",localpath));
				skipexec = true;
				return true;
			}

			//■リトライする場合はアップロード
			while (FTPIO.UploadFile(localpath, uploaduri, username, password, bgworker) == false)
			{
				//キャンセルされた場合終了
				if (bgworker != null && bgworker.WorkerSupportsCancellation && bgworker.CancellationPending) { return false; }
				//リトライスキップ判定
				bool? result = Message.ShowRetrySkip(window ,string.Format("{0} にファイルをアップロードできませんでした。", uploaduri));
				// A null answer means skip: the method returns true with skipexec set. False
				// aborts, and true uploads again.
				if (result == null)
				{
					skipexec = true;
					return true;
				}
				if (result == false)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 指定したリクエストを使用して、ファイルのリネームを行います。
		/// </summary>
		/// <param name="ftpsrcpath">移動元ファイルパス</param>
		/// <param name="ftpdestpath">移動先ファイルパス</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <returns>成功したならTrue</returns>
		public static bool RenameFile(string ftpsrcpath, string ftpdestpath, string username, string password)
		{
			try
			{
				ftpsrcpath = GetFtpUri(ftpsrcpath);
				if (string.IsNullOrEmpty(ftpsrcpath)) return false;
				ftpdestpath = GetFtpUri(ftpdestpath);
				if (string.IsNullOrEmpty(ftpdestpath)) return false;
				// An existing destination is removed first, so the rename can overwrite. If the
				// rename then fails, the old destination is already gone. A destination that names
				// the source itself is not deleted.
				if (string.Equals(ftpsrcpath, ftpdestpath)) return ExistFile(ftpsrcpath, username, password);
				// Paths that differ only in letter case or a trailing '/' are the same to Equal,
				// so the destination is not deleted for them, and the rename still runs.
				if (Equal(ftpsrcpath, ftpdestpath) == false && DeleteFile(ftpdestpath, username, password) == false) return false;

				FtpWebRequest request = GetFtpWebRequest(ftpsrcpath, username, password, WebRequestMethods.Ftp.Rename);
				if (request == null) return false;
				//■リクエストの RenameTo プロパティに、新しくしたいファイル名（文字列）を代入します。
				//■カレントディレクトリ以外を指定した場合、RenameTo に必ずフルパスを指定してファイル名変更を行わないと例外エラーが発生します。
				Uri srcuri = new Uri(ftpsrcpath, UriKind.Absolute);
				Uri desturi = new Uri(ftpdestpath, UriKind.Absolute);
				Uri relativeuri = srcuri.MakeRelativeUri(desturi);
				request.RenameTo = Uri.UnescapeDataString(relativeuri.OriginalString);
				using (FtpWebResponse response = request.GetResponse() as FtpWebResponse)
				{
					if (response == null) return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(ftpsrcpath);
				Log.WriteLine(ftpdestpath);
				Error.Message = ex.Message;
				return false;
			}
		}
		/// <summary>
		/// 指定したリクエストを使用して、ファイルの移動を行います。
		/// </summary>
		/// <param name="ftpsrcpath">移動元ファイルパス</param>
		/// <param name="ftpdestpath">移動先ファイルパス</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功したならTrue</returns>
		public static bool MoveFile(string ftpsrcpath, string ftpdestpath, string username, string password, BackgroundWorker bgworker)
		{
			try
			{
				ftpsrcpath = GetFtpUri(ftpsrcpath);
				if (string.IsNullOrEmpty(ftpsrcpath)) return false;
				// Unlike RenameFile, a missing source fails at once, and the destination's parent
				// folders are created before anything at the destination is deleted.
				if (ExistFile(ftpsrcpath, username, password) == false) return false;
				ftpdestpath = GetFtpUri(ftpdestpath);
				if (string.IsNullOrEmpty(ftpdestpath)) return false;
				if (CreateDirectory(GetParentPath(ftpdestpath), username, password) == false) return false;
				// A destination that names the source itself is not deleted first.
				if (string.Equals(ftpsrcpath, ftpdestpath)) return true;
				if (Equal(ftpsrcpath, ftpdestpath) == false && DeleteFile(ftpdestpath, username, password) == false) return false;
				FtpWebRequest request = GetFtpWebRequest(ftpsrcpath, username, password, WebRequestMethods.Ftp.Rename);
				if (request == null) return false;
				//■リクエストの RenameTo プロパティに、新しくしたいファイル名（文字列）を代入します。
				//■カレントディレクトリ以外を指定した場合、RenameTo に必ずフルパスを指定してファイル名変更を行わないと例外エラーが発生します。
				Uri srcuri = new Uri(ftpsrcpath, UriKind.Absolute);
				Uri desturi = new Uri(ftpdestpath, UriKind.Absolute);
				Uri relativeuri = srcuri.MakeRelativeUri(desturi);
				request.RenameTo = Uri.UnescapeDataString(relativeuri.OriginalString);
				using (FtpWebResponse response = request.GetResponse() as FtpWebResponse)
				{
					if (response == null) return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(ftpsrcpath);
				Log.WriteLine(ftpdestpath);
				return false;
			}
		}
		/// <summary>
		/// リトライメッセージ付きでFTPファイルの移動を行います。
		/// </summary>
		/// <param name="window">ウィンドウ</param>
		/// <param name="ftpsrcpath">移動元ファイルパス</param>
		/// <param name="ftpdestpath">移動先ファイルパス</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功ならTrue</returns>
		public static bool RetryMoveFile(Window window, string ftpsrcpath, string ftpdestpath, string username, string password, BackgroundWorker bgworker)
		{
			//■リネーム元ファイルが存在しないなら終了
			if (FTPIO.ExistFile(ftpsrcpath, username, password) == false)
			{
				Message.ShowError(window, string.Format("{0} が存在しません。",ftpsrcpath));
				return false;
			}
			//■リトライする場合は移動
			while (FTPIO.MoveFile(ftpsrcpath, ftpdestpath, username, password, bgworker) == false)
			{
				//キャンセルされた場合終了
				if (bgworker != null && bgworker.WorkerSupportsCancellation && bgworker.CancellationPending) { return false; }
				bool result = Message.ShowRetry(window, string.Format("{0} にファイルを移動できませんでした。", ftpdestpath));
				//リトライしない場合終了
				if (result == false)
				{
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// リトライスキップメッセージ付きでFTPファイルの移動を行います。
		/// </summary>
		/// <param name="window">ウィンドウ</param>
		/// <param name="ftpsrcpath">移動元ファイルパス</param>
		/// <param name="ftpdestpath">移動先ファイルパス</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功ならTrue</returns>
		public static bool RetryMoveFile(Window window, string ftpsrcpath, string ftpdestpath, string username, string password, BackgroundWorker bgworker, out bool skipexec)
		{
			//■スキップフラグチェック
			skipexec = false;

			//■リネーム元ファイルが存在しないなら終了
			if (FTPIO.ExistFile(ftpsrcpath, username, password) == false)
			{
				Message.ShowError(window, string.Format("{0} が存在しません。",ftpsrcpath));
				// A missing source is treated as a skip: the error is shown, skipexec is set and
				// true is returned.
				skipexec = true;
				return true;
			}
			//■リトライする場合は移動
			while (FTPIO.MoveFile(ftpsrcpath, ftpdestpath, username, password, bgworker) == false)
			{
				//キャンセルされた場合終了
				if (bgworker != null && bgworker.WorkerSupportsCancellation && bgworker.CancellationPending) { return false; }
				bool? result = Message.ShowRetrySkip(window, string.Format("{0} にファイルを移動できませんでした。", ftpdestpath));
				//エラーNoの場合は処理続行
				if (result == null)
				{
					skipexec = true;
					return true;
				}
				//リトライしない場合終了
				if (result == false)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// 指定したリクエストを使用して、ファイルのコピーを行います。
		/// </summary>
		/// <param name="ftpsrcpath">コピー元パス</param>
		/// <param name="ftpdestpath">コピー先パス</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功したならTrue</returns>
		public static bool CopyFile(string ftpsrcpath, string ftpdestpath, string username, string password, BackgroundWorker bgworker, ref long filesize)
		{
			// The copy is made by downloading the source to a local temporary file and uploading
			// that file to the destination. Progress therefore runs from 0 to 1000 twice, once for
			// each phase.
			ftpsrcpath = GetFtpUri(ftpsrcpath);
			ftpdestpath = GetFtpUri(ftpdestpath);
			if (ExistFile(ftpsrcpath, username, password) == false) return false;
			//■ファイル名を取得
			string filename = PathIO.GetFileName(ftpdestpath);
			// A destination without a file name part is rejected before anything is transferred.
			if (string.IsNullOrEmpty(filename)) return false;
			//■一時ファイル名を生成
			string localpath = Path.GetTempFileName();
			try
			{
				// Path.GetTempFileName creates an empty file. It is removed so that DownloadFile
				// can move its own temporary file into this name.
				PathIO.DeleteFile(localpath, false);
				//■ローカルにダウンロード
				if (DownloadFile(ftpsrcpath, localpath, username, password, bgworker, ref filesize) == false)
				{
					return false;
				}
				//■FTPにアップロード
				if (UploadFile(localpath, ftpdestpath, username, password, bgworker) == false)
				{
					return false;
				}

				return true;
			}
			finally
			{
				// The local copy is removed whether the copy succeeds, fails or throws.
				PathIO.DeleteFile(localpath, false);
			}
		}

		/// <summary>
		/// FTPリクエストを生成します。
		/// </summary>
		/// <param name="ftpuri">FTPファイルのURI</param>
		/// <param name="username">アカウント名</param>
		/// <param name="password">パスワード</param>
		/// <param name="method">FTPメソッド</param>
		/// <returns>FTPリクエスト</returns>
		public static FtpWebRequest GetFtpWebRequest(string ftpuri, string username, string password, string method)
		{
			try
			{
				ftpuri = GetFtpUri(ftpuri);
				if (string.IsNullOrEmpty(ftpuri)) return null;
				// The path is normalized again here, so callers may pass raw or already normalized
				// paths. A second pass leaves a normalized path unchanged, because the %XX escapes
				// contain none of the escaped characters.
				FtpWebRequest request = WebRequest.Create(ftpuri) as FtpWebRequest;
				request.Credentials = new NetworkCredential(username, password);
				request.ConnectionGroupName = string.Format("SearchManager",Thread.CurrentThread.ManagedThreadId);
				request.Method = method;
				request.KeepAlive = KeepAlive;
				// Binary mode transfers bytes unchanged, and a null Proxy makes every request
				// connect directly to the server.
				request.UseBinary = true;
				// KeepAlive and UsePassive are copied from the static fields at this moment, so
				// Initialize must run before the requests it should affect.
				request.UsePassive = UsePassive;
				request.Proxy = null;
				return request;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(ftpuri);
				Error.Message = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// 有効なURIに変換します。
		/// </summary>
		/// <param name="ftpuri">パス</param>
		/// <returns>結果</returns>
		public static string GetFtpUri(string ftpuri)
		{
			if (string.IsNullOrEmpty(ftpuri)) return string.Empty;
			//■ \を/に置き換える
			ftpuri = ftpuri.Replace('\\', '/');
			//■ FTP で始まらない場合は追加
			if (ftpuri.StartsWith(@"ftp://", StringComparison.OrdinalIgnoreCase) == false)
			{
				ftpuri = @"ftp://" + ftpuri;
			}
			//■ / で区切って後ろの方だけ取得する
			int pathidx = ftpuri.IndexOf('/', @"ftp://".Length);
			if (pathidx < 0) return ftpuri;
			string path = ftpuri.Substring(pathidx);
			if (string.IsNullOrEmpty(path)) return ftpuri;

			//■ エスケープ
			path = path.Replace("!",Uri.EscapeDataString("!"));
			path = path.Replace("#", Uri.EscapeDataString("#"));
			path = path.Replace("$", Uri.EscapeDataString("$"));
			path = path.Replace("&", Uri.EscapeDataString("&"));
			path = path.Replace("'", Uri.EscapeDataString("'"));
			path = path.Replace("(", Uri.EscapeDataString("("));
			path = path.Replace(")", Uri.EscapeDataString(")"));
			path = path.Replace("*", Uri.EscapeDataString("*"));
			path = path.Replace("+", Uri.EscapeDataString("+"));
			path = path.Replace(",", Uri.EscapeDataString(","));
			path = path.Replace(":", Uri.EscapeDataString(":"));
			path = path.Replace(";", Uri.EscapeDataString(";"));
			path = path.Replace("=", Uri.EscapeDataString("="));
			path = path.Replace("?", Uri.EscapeDataString("?"));
			path = path.Replace("@", Uri.EscapeDataString("@"));
			path = path.Replace("[", Uri.EscapeDataString("["));
			path = path.Replace("]", Uri.EscapeDataString("]"));
			
			return CombinePath(ftpuri.Substring(0, pathidx), path);
		}
	}
}
