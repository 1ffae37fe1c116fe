/*
 * Exposes the mutex features to COM clients through ITLLibMutex, with ITLLibMutexEvents as an
 * empty event source. Dialog methods normalize the paths, create a modal WPF window owned by the
 * caller's handle, run TLLicense.Startup on it and return its dialog result; errors go to the log
 * and a message box. Query methods load TLSetting first, resolve paths through MutexItem and
 * record errors in Error.Message without showing any UI. GetStatusType fills two case-insensitive
 * path caches, which ServerToLocal, LocalToServer and ExistMutex consult through GetCachePath
 * before building a MutexItem.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ObmeLix.Common;
using ObmeLix.Core.Database;
using ObmeLix.Core.Manager;
using ObmeLix.License;
using ObmeLix.Setting;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace ObmeLix.Interface
{
	[Guid("125B9F2A-B4F7-4CA1-8C6E-6BAA16DDFEB3")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComVisible(true)]
	public interface ITLLibMutexEvents
	{
	}

	[Guid("2899D786-F7F0-45EA-A115-6A27DF30D43F")]
	public interface ITLLibMutex
	{
		bool Show(IntPtr hwnd, string path);
		bool Download(IntPtr hwnd, string[] path);
		bool Checkout(IntPtr hwnd, string[] path);
		bool Checkin(IntPtr hwnd, string[] path);
		bool Cancel(IntPtr hwnd, string[] path);
		bool History(IntPtr hwnd, string path);
		bool Delete(IntPtr hwnd, string[] paths);
		bool IsCheckout(string filepath, bool cuurentuser);
		bool GetRootFolders(out string[] names, out string[] servers, out string[] locals);
		void GetSubFiles(string folderpath, out string[] subfiles);
		void GetSubFolders(string folderpath, out string[] subfolders);
		void ServerToLocal(string serverpath, out string localpath);
		void LocalToServer(string localpath, out string serverpath);
		bool GetStatusType(string filepath, out int type);
		bool Connected();
		void GetKeyDates(string[] filepath, out string[] keys, out string[] locals, out string[] modifieds, out long[] size, out string[] usernames);
		void GetSubFoldersEx(string folderpath, out string[] subfolders, out int[] types);
		bool IsUsedFTP(string path);
	}

	[Guid("F3461E33-9D2C-45B8-9BB0-A33985728DCD")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces(typeof(ITLLibMutexEvents))]
    [ProgId("ZallevelObmeLix.Library.Mutex")]
	public class TLLibMutex : ITLLibMutex
	{
        /// <summary>
        /// Maps local paths to server paths. It is written only by GetStatusType and read by
        /// GetCachePath. Keys compare ordinal and case-insensitive, so C:\Work\A.txt and
        /// c:\work\a.TXT are the same entry. Entries are only added or overwritten, so they last as
        /// long as this object.
        /// </summary>
        private ConcurrentDictionary<string, string> local2server = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps server paths to local paths, set right after local2server with the same pair.
        /// </summary>
        private ConcurrentDictionary<string, string> server2local = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        
        public TLLibMutex()
		{
		}

		public bool Show(IntPtr hwnd, string path)
		{
			UI.Mutex.MutexWindow window = null;

			try
			{
				// Trailing spaces, quotes and backslashes are removed before the path reaches the
				// window, and a null path becomes empty.
				this.NormalizePath(ref path);

				window = new UI.Mutex.MutexWindow(hwnd, path);
                TLLicense.Startup(window, new[] { ProductType.eMutex });

				// A dialog closed without a result gives null, which GetValueOrDefault turns into
				// false.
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
				// Runs after success or failure, so the caller's window is passed to
				// Utility.ActiveWindow even when no dialog opened.
				Utility.ActiveWindow(hwnd);
			}
		}

        public bool Show(IntPtr hwnd, string[] paths)
        {
			UI.Mutex.DownloadWindow window = null;

			try
            {
                // A null array throws here; the catch reports it with a message box and returns
                // false.
                this.NormalizePath(ref paths);

                // Uses the same DownloadWindow as Download, differing only in that AfterOpen is
                // set.
                window = new UI.Mutex.DownloadWindow(hwnd, paths) { AfterOpen = true };
                TLLicense.Startup(window, new[] { ProductType.eMutex });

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

        public bool Edit(IntPtr hwnd, string[] paths)
        {
            UI.Mutex.CheckoutWindow window = null;

            try
            {
                this.NormalizePath(ref paths);

                // Matches Checkout except that AfterOpen is set on the window.
                window = new UI.Mutex.CheckoutWindow(hwnd, paths) { AfterOpen = true };
                TLLicense.Startup(window, new[] { ProductType.eMutex });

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

        public bool Download(IntPtr hwnd, string[] paths)
		{
			UI.Mutex.DownloadWindow window = null;

			try
			{
				this.NormalizePath(ref paths);

				window = new UI.Mutex.DownloadWindow(hwnd, paths);
                // Startup has to come before ShowDialog, because ShowDialog blocks until the
                // window closes.
                TLLicense.Startup(window, new[] { ProductType.eMutex });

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

		public bool Checkout(IntPtr hwnd, string[] paths)
		{
			UI.Mutex.CheckoutWindow window = null;

			try
			{
				this.NormalizePath(ref paths);

				window = new UI.Mutex.CheckoutWindow(hwnd, paths);
                TLLicense.Startup(window, new[] { ProductType.eMutex });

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

		public bool Checkin(IntPtr hwnd, string[] paths)
		{
			UI.Mutex.CheckinWindow window = null;

			try
			{
				this.NormalizePath(ref paths);

				window = new UI.Mutex.CheckinWindow(hwnd, paths);
                TLLicense.Startup(window, new[] { ProductType.eMutex });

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

		public bool Cancel(IntPtr hwnd, string[] paths)
		{
			UI.Mutex.CancelWindow window = null;

			try
			{
				this.NormalizePath(ref paths);

				window = new UI.Mutex.CancelWindow(hwnd, paths);
                TLLicense.Startup(window, new[] { ProductType.eMutex });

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

		public bool History(IntPtr hwnd, string path)
		{
			UI.History.MutexHistoryWindow window = null;

			try
			{
				// The single-path overload turns a null path into an empty one instead of
				// throwing.
				this.NormalizePath(ref path);

				window = new UI.History.MutexHistoryWindow(hwnd, path);
                TLLicense.Startup(window, new[] { ProductType.eMutex });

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

		public bool Delete(IntPtr hwnd, string[] paths)
		{
			UI.Mutex.DeleteWindow window = null;

			try
			{
				// Paths are normalized in place, so the elements of the array object passed in are
				// changed as well.
				this.NormalizePath(ref paths);

				window = new UI.Mutex.DeleteWindow(hwnd, paths);
                TLLicense.Startup(window, new[] { ProductType.eMutex });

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

		/// <summary>
		/// Returns true only when the file resolves to an item with a nonzero ID whose server file
		/// exists, the given path is that item's local path, and the master status carries the
		/// checkout flag. With cuurentuser set, the checkout user must also match the Windows user.
		/// Every other outcome, including an exception, is false.
		/// </summary>
		public bool IsCheckout(string filepath, bool cuurentuser)
		{
			try
			{
                if (TLSetting.Load() == false)
                    return false;

                this.NormalizePath(ref filepath);

				ObmeLix.Core.Manager.MutexItem item = new ObmeLix.Core.Manager.MutexItem(filepath);
				if (item.ID == 0 || PathIO.ExistsFile(item.ServerPath) == false)
					return false;

				// A path that MutexItem resolves but that is not the item's local path, such as
				// its server path, is not reported as checked out.
				if (PathIO.Equal(filepath, item.LocalPath) == false)
					return false;

				// マスタステータスをチェックしチェックアウト中か判定する
				using (Core.Database.Mutex mutex = new Core.Database.Mutex())
				{
					string userName;
					MutexStatus mutexStatus = mutex.GetMasterStatus(item.ServerPath, out userName);
					if (mutexStatus.HasFlag(MutexStatus.eCheckout) == false)
						return false;
					// With cuurentuser set, the checkout user must match the Windows user name,
					// ignoring case as Windows does.
					if (cuurentuser && String.Compare(Environment.UserName, userName, true) != 0)
						return false;
					return true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				// Query methods record the error in Error.Message instead of showing a message
				// box.
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Returns the configured roots as three arrays that share the same index. The outputs stay
		/// null when settings fail to load, mutex is disabled or Roots is null.
		/// </summary>
		public bool GetRootFolders(out string[] names, out string[] servers, out string[] locals)
        {
            locals = null;
            servers = null;
            names = null;
            try
            {
                if (TLSetting.Load() == false)
                {
                    return false;
                }
                if (TLSetting.System.MutexEnable == false)
                {
                    return false;
                }
				MutexRoot[] roots = MutexDirManager.Roots;
                if (roots == null)
                {
                    return false;
                }
                names = roots.Select(item => item.Name).ToArray();
                servers = roots.Select(item => item.ServerPath).ToArray();
                locals = roots.Select(item => item.LocalPath).ToArray();
                // Two roots give three arrays of length 2 and true. Zero roots give three empty
                // arrays but false.
                return names.Length != 0 && names.Length == servers.Length && names.Length == locals.Length;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

		/// <summary>
		/// Lists the files under the folder as server paths. subfiles stays null when settings fail
		/// to load or an exception occurs, so callers must check for null.
		/// </summary>
		public void GetSubFiles(string folderpath, out string[] subfiles)
		{
			subfiles = null;

			try
			{
                if (TLSetting.Load() == false)
                    return;

				this.NormalizePath(ref folderpath);

				ObmeLix.Core.Manager.MutexItem item = new ObmeLix.Core.Manager.MutexItem(folderpath, true);
				subfiles = item.GetFiles().Select(mutex => mutex.ServerPath).ToArray();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
		}

		public void GetSubFolders(string folderpath, out string[] subfolders)
		{
			subfolders = null;

			try
			{
                if (TLSetting.Load() == false)
                    return;

				this.NormalizePath(ref folderpath);

				ObmeLix.Core.Manager.MutexItem item = new ObmeLix.Core.Manager.MutexItem(folderpath, true);
				subfolders = item.GetFolders().Select(mutex => mutex.ServerPath).ToArray();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
		}
        
		/// <summary>
		/// A path cached by an earlier GetStatusType call is answered from the cache; otherwise
		/// MutexItem resolves it. localpath stays empty when settings fail to load.
		/// </summary>
		public void ServerToLocal(string serverpath, out string localpath)
		{
			localpath = String.Empty;
			try
			{
                if (TLSetting.Load() == false)
                    return;

				this.NormalizePath(ref serverpath);
				// On a cache miss, GetCachePath has set localpath to null, and the MutexItem
				// lookup then replaces it.
				if (GetCachePath(serverpath, out _, out localpath) == false)
				{
					localpath = new ObmeLix.Core.Manager.MutexItem(serverpath).LocalPath;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
		}

		public void LocalToServer(string localpath, out string serverpath)
		{
			serverpath = String.Empty;
			try
			{
                if (TLSetting.Load() == false)
                    return;

				this.NormalizePath(ref localpath);
				if (GetCachePath(localpath, out serverpath, out _) == false)
				{
					serverpath = new ObmeLix.Core.Manager.MutexItem(localpath).ServerPath;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
		}

		/// <summary>
		/// Computes the overlay type for a file and caches its local and server paths. Returns
		/// false only when settings fail to load or an exception occurs. Excluded or unresolvable
		/// paths return true with type left at 0.
		/// </summary>
		public bool GetStatusType(string filepath, out int type)
		{
			type = 0;

			try
			{
                if (TLSetting.Load() == false)
                {
                    return false;
                }

				this.NormalizePath(ref filepath);

                if (TLSetting.IsExcludeForMutex(filepath))
                {
                    return true;
                }

				string serverpath;
                string localpath;
                // The cache result is ignored here; both outputs are checked below instead.
                GetCachePath(filepath, out serverpath, out localpath);
				// The connection is opened before the path is resolved, so it is also opened and
				// disposed for paths that end up unresolved.
				using (Core.Database.Mutex mutex = new Core.Database.Mutex())
				{
					if (String.IsNullOrEmpty(serverpath) || String.IsNullOrEmpty(localpath))
					{
						ObmeLix.Core.Manager.MutexItem item = new ObmeLix.Core.Manager.MutexItem(filepath);
						if (String.IsNullOrEmpty(item.ServerPath))
						{
							return true;
						}
                        localpath = item.LocalPath;
                        serverpath = item.ServerPath;
                    }
					if (String.IsNullOrEmpty(serverpath) || String.IsNullOrEmpty(localpath))
					{
						return true;
					}

					// The overlay is judged for the current Windows user, and its enum value is
					// returned as an int.
					type = (int)UtilityEx.GetOverlayType(mutex, localpath, serverpath, Environment.UserName);
                    // Caching happens only after a successful overlay lookup, so later
                    // ServerToLocal and LocalToServer calls for this file skip MutexItem.
                    local2server[localpath] = serverpath;
                    server2local[serverpath] = localpath;

					return true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

        /// <summary>
        /// Reports true without checking any connection.
        /// </summary>
        public bool Connected()
        {
            return true;
        }

		/// <summary>
		/// Fills five arrays that follow filepaths, one entry per input index. They are allocated
		/// before anything can fail, so callers get arrays of the input length, which is zero for
		/// null input. Entries stay null or 0 from the index where settings fail to load or an
		/// exception stops the loop.
		/// </summary>
		public void GetKeyDates(string[] filepaths, out string[] keys, out string[] locals, out string[] modifieds, out long[] size, out string[] usernames)
		{
			int length = filepaths == null ? 0 : filepaths.Length;

			keys = new string[length];
			modifieds = new string[length];
			usernames = new string[length];
			locals = new string[length];
			size = new long[length];
			if (filepaths == null)
				return;

			try
			{
                if (TLSetting.Load() == false)
					return;

				for (int i = 0; i < length; i++)
				{
					// Paths are used as given, without NormalizePath.
					ObmeLix.Core.Manager.MutexItem item = new ObmeLix.Core.Manager.MutexItem(filepaths[i], false);
					keys[i] = item.ServerPath;
					locals[i] = item.LocalPath;
					DateTime lastModified;
					if (item.GetLastModified(true, out lastModified))
					{
						// DateTime.ToString uses the current culture, so the text format depends
						// on the machine's settings. A date that cannot be read gives an empty
						// string.
						modifieds[i] = lastModified.ToString();
					}
					else
					{
						modifieds[i] = String.Empty;
					}
					size[i] = item.GetSize(true);
					usernames[i] = item.GetCheckoutUserName();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
		}

		/// <summary>
		/// Like GetSubFolders, but also returns each subfolder's overlay type at the same index.
		/// The folder path is not normalized, and both outputs stay null on failure.
		/// </summary>
		public void GetSubFoldersEx(string folderpath, out string[] subfolders, out int[] types)
		{
			subfolders = null;
			types = null;

			try
			{
                if (TLSetting.Load() == false)
                    return;

				ObmeLix.Core.Manager.MutexItem item = new ObmeLix.Core.Manager.MutexItem(folderpath, true);
				ObmeLix.Core.Manager.MutexItem[] subItems = item.GetFolders();
				subfolders = subItems.Select(mutex => mutex.ServerPath).ToArray();
				types = subItems.Select(mutex => (int)mutex.GetOverlayType()).ToArray();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
		}

        public bool IsUsedFTP(string path)
        {
            try
            {
                if (TLSetting.Load() == false)
                {
                    return false;
                }

                Core.Manager.MutexItem item = new Core.Manager.MutexItem(path);

                return item.IsUsedFTP;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Strips trailing whitespace, then trailing quotes, then trailing backslashes, in that
        /// order. C:\Work\" followed by a space becomes C:\Work, and a drive root C:\ becomes C:.
        /// Null or empty input becomes String.Empty.
        /// </summary>
        protected void NormalizePath(ref string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				path = String.Empty;
			}
			else
			{
				path = path.TrimEnd().TrimEnd('"').TrimEnd('\\');
			}
		}

		/// <summary>
		/// Normalizes each element in place; the array itself must not be null.
		/// </summary>
		protected void NormalizePath(ref string[] paths)
		{
			for (int i = 0; i < paths.Length; i++)
			{
				this.NormalizePath(ref paths[i]);
			}
		}

		/// <summary>
		/// True when the path is in the path cache or falls under a configured mutex root. A null
		/// path makes the dictionary lookup throw, which is logged and gives false.
		/// </summary>
		protected bool ExistMutex(string path)
		{
			try
			{
				if (GetCachePath(path, out _, out _))
					return true;

				MutexDirManager manager = new MutexDirManager();
				return manager.GetRoot(path) != null;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// True as soon as one path qualifies; null or empty arrays give false.
		/// </summary>
		protected bool ExistMutex(string[] paths)
		{
			try
			{
				if (paths == null)
					return false;

				foreach (string path in paths)
				{
					if (this.ExistMutex(path))
					{
						return true;
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Looks the path up first as a local path, then as a server path, and returns true only
		/// when both sides are known. For example, C:\Work\a.txt cached by GetStatusType yields its
		/// server path, with itself as localpath.
		/// </summary>
		protected bool GetCachePath(string path, out string serverpath, out string localpath)
		{
			serverpath = String.Empty;
			localpath = String.Empty;

            // On a miss, TryGetValue writes null into the out argument, so after two misses both
            // outputs are null rather than empty.
            if (local2server.TryGetValue(path, out serverpath))
			{
				localpath = path;
			}
            else if (server2local.TryGetValue(path, out localpath))
            {
                serverpath = path;
            }

            return String.IsNullOrEmpty(serverpath) == false && String.IsNullOrEmpty(localpath) == false;
		}
	}
}
