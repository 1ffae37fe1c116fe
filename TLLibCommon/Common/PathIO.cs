/*
 * Static helpers for paths and files that mostly report failure through the return value instead
 * of throwing. The string helpers treat both '\' and '/' as separators and compare without case.
 * The file operations catch exceptions, write them to Log and often set Error.Message. Move, copy
 * and XML save first create the destination's parent folder through GetParentPath and
 * CreateDirectory, then delete an existing target or clear its attributes, so callers get
 * overwrite behaviour. Windows Search scope URLs and mapped drives are converted to and from plain
 * folder paths.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace ObmeLix.Common
{
	/// <summary>
	/// ファイルパス関連のクラスです。
	/// </summary>
	public static class PathIO
	{
		/// <summary>
		/// パスの区切り文字（Windows形式とLinux形式の両方）
		/// </summary>
		private static readonly char[] Separators = new char[] { '\\', '/' };

		/// <summary>
		/// 参照関係を持つファイルの拡張子
		/// </summary>
		private static readonly string[] ReferenceExts = new string[]
		{
			Const.EXT_SLDPRT, Const.EXT_SLDASM, Const.EXT_SLDDRW,
			Const.EXT_CSD, Const.EXT_CSP, Const.EXT_CST
		};

		/// <summary>
		/// ネットワークドライブの接続先を取得します。
		/// </summary>
		[DllImport("mpr.dll", CharSet = CharSet.Unicode)]
		private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

		/// <summary>
		/// 比較用に区切り文字を \ に揃え、末尾の区切り文字を取り除きます。
		/// </summary>
		private static string Normalize(string path)
		{
			// Only '/' is rewritten and only trailing '\' is removed, so "C:/Data/" becomes
			// "C:\Data". A drive root "C:\" becomes "C:", which still matches "c:/" under Equal.
			return path.Replace('/', '\\').TrimEnd('\\');
		}

		/// <summary>
		/// パスが等しいかチェック
		/// </summary>
		/// <param name="path1">パス1</param>
		/// <param name="path2">パス2</param>
		/// <returns>大文字小文字と末尾の区切り文字を無視して等しいならTrue</returns>
		public static bool Equal(string path1, string path2)
		{
			// A null or empty side never equals anything, not even another empty path.
			if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2)) return false;
			return string.Compare(Normalize(path1), Normalize(path2), true) == 0;
		}

		/// <summary>
		/// フォルダが親フォルダ自身またはその配下にあるかを返します。
		/// </summary>
		/// <param name="parent">親フォルダのパス</param>
		/// <param name="child">調べるパス</param>
		/// <returns>同じフォルダか配下ならTrue</returns>
		public static bool IsSubFolder(string parent, string child)
		{
			if (string.IsNullOrEmpty(parent) || string.IsNullOrEmpty(child)) return false;
			parent = Normalize(parent);
			child = Normalize(child);
			// The added "\" keeps a sibling that shares a prefix out: parent "C:\A" matches "C:\A"
			// and "C:\a\b" but not "C:\AB".
			return string.Compare(parent, child, true) == 0 || child.StartsWith(parent + "\\", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// パスを結合します。
		/// </summary>
		/// <param name="path1">パス1</param>
		/// <param name="path2">パス2</param>
		/// <returns>結合されたパス</returns>
		public static string CombinePath(string path1, string path2)
		{
			// path2 is made relative so that Path.Combine does not drop path1. Separators follow
			// the running system, so "ZALLEVEL\\SearchManager2" is also a folder path off Windows.
			return Path.Combine(path1, path2.TrimStart(Separators)).Replace('\\', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// 末尾に区切り文字を追加します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>結果</returns>
		public static string AddLastSeparator(string path)
		{
			if (string.IsNullOrEmpty(path)) return string.Empty;
			// A path that already ends in either separator is returned unchanged, whatever other
			// separators it contains.
			if (path.EndsWith("\\") || path.EndsWith("/")) return path;
			// A path written with '/' only gets '/', any other path gets '\'.
			return path + ((path.IndexOf('/') >= 0 && path.IndexOf('\\') < 0) ? "/" : "\\");
		}

		/// <summary>
		/// ファイルの親パスを取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>親パス</returns>
		public static string GetParentPath(string path)
		{
			if (string.IsNullOrEmpty(path)) return string.Empty;
			// Trailing separators are dropped first, so "C:\a\b\" and "C:\a\b" both give "C:\a".
			string trimmed = path.TrimEnd(Separators);
			int idx = trimmed.LastIndexOfAny(Separators);
			// A bare name such as "a.txt", or a root like "C:\" after trimming, has no separator
			// and so no parent.
			if (idx < 0) return string.Empty;
			//■ルート（C:\ や /）は区切り文字を残す
			if (idx == 0 || trimmed[idx - 1] == ':') return trimmed.Substring(0, idx + 1);
			// "C:\a\b" gives "C:\a"; through the root case above, "C:\a" gives "C:\" and "/a"
			// gives "/".
			return trimmed.Substring(0, idx);
		}

		/// <summary>
		/// ファイル名を取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>ファイル名（末尾が区切り文字なら空文字）</returns>
		public static string GetFileName(string path)
		{
			if (string.IsNullOrEmpty(path)) return string.Empty;
			// With no separator, LastIndexOfAny gives -1, so the +1 keeps the whole string:
			// "a.txt" stays "a.txt", while "C:\a\" gives an empty name.
			return path.Substring(path.LastIndexOfAny(Separators) + 1);
		}

		/// <summary>
		/// ファイルまたはフォルダの名前を取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>名前</returns>
		public static string GetName(string path)
		{
			if (string.IsNullOrEmpty(path)) return string.Empty;
			// Trimming first lets a folder path with a trailing separator yield its last name:
			// "C:\a\b\" gives "b".
			return GetFileName(path.TrimEnd(Separators));
		}

		/// <summary>
		/// 拡張子を除いたファイル名を取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>拡張子を除いたファイル名</returns>
		public static string GetFileTitle(string path)
		{
			string name = GetFileName(path);
			// Only the file name is searched, so a dot in a folder name is ignored. The last dot
			// wins: "a.b.txt" gives "a.b", and ".txt" gives an empty title.
			int idx = name.LastIndexOf('.');
			return (idx < 0) ? name : name.Substring(0, idx);
		}

		/// <summary>
		/// ファイルの拡張子を取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>ピリオド付きの拡張子（無ければ空文字）</returns>
		public static string GetFileExt(string path)
		{
			string name = GetFileName(path);
			int idx = name.LastIndexOf('.');
			// The period is kept and the last dot decides: "a.tar.gz" gives ".gz", ".gitignore"
			// gives the whole name, and a name without a dot gives an empty string.
			return (idx < 0) ? string.Empty : name.Substring(idx);
		}

		/// <summary>
		/// 完全パスを取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>完全パス（取得できない場合は元のパス）</returns>
		public static string GetFullPath(string path)
		{
			try
			{
				// Relative paths are resolved against the process's current directory.
				return Path.GetFullPath(path);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				// Null, empty or invalid input is logged and handed back as given, so a null path
				// comes back as null.
				return path;
			}
		}

		/// <summary>
		/// ドライブ名（ルート）を取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>ドライブ名（取得できない場合は空文字）</returns>
		public static string GetDriveName(string path)
		{
			try
			{
				// GetPathRoot gives "C:\" for "C:\a", "\\srv\share" for a UNC path and "" for a
				// relative one; null input becomes "" through the ??.
				return Path.GetPathRoot(path) ?? string.Empty;
			}
			catch
			{
				// Any exception from GetPathRoot also gives an empty root, so callers never
				// receive null.
				return string.Empty;
			}
		}

		/// <summary>
		/// UNCパスかを判定します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>UNCパスならTrue</returns>
		public static bool IsUncPath(string path)
		{
			if (string.IsNullOrEmpty(path)) return false;
			// Only a leading double backslash counts; a form such as "//srv/share" is not treated
			// as UNC.
			return path.StartsWith(@"\\");
		}

		/// <summary>
		/// UNCパスからサーバ名を取得します。
		/// </summary>
		/// <param name="path">UNCパス</param>
		/// <returns>サーバ名（UNCパスでなければ空文字）</returns>
		public static string GetServerNameForUNC(string path)
		{
			if (IsUncPath(path) == false) return string.Empty;
			string server = path.Substring(2);
			int idx = server.IndexOfAny(Separators);
			// "\\srv\share\a" gives "srv"; "\\srv" with no further separator also gives "srv".
			return (idx < 0) ? server : server.Substring(0, idx);
		}

		/// <summary>
		/// ネットワークドライブ上のパスかを判定します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>ネットワークドライブならTrue</returns>
		public static bool IsRemoteDrive(string path)
		{
			try
			{
				// DriveInfo throws for the empty root that GetDriveName returns for relative or
				// invalid paths; that exception, like any other, gives false.
				return new DriveInfo(GetDriveName(path)).DriveType == DriveType.Network;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// ローカルドライブ上のパスかを判定します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>固定ドライブまたはリムーバブルドライブならTrue</returns>
		public static bool IsLocalDrive(string path)
		{
			try
			{
				// UNC paths are excluded before DriveInfo is asked, so a share never counts as
				// local.
				if (IsUncPath(path)) return false;
				DriveType type = new DriveInfo(GetDriveName(path)).DriveType;
				// Other drive types, such as CD-ROM, RAM disk, network or unknown, return false.
				return type == DriveType.Fixed || type == DriveType.Removable;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// ネットワークドライブのパスをUNCパスに変換します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>UNCパス（変換できない場合は元のパス）</returns>
		public static string ConvertRemoteDriveToUNC(string path)
		{
			try
			{
				// Only paths that start with a drive letter are looked up; the first two
				// characters, for example "Z:", are passed to WNetGetConnection as the local
				// device name.
				if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':') return path;
				StringBuilder remote = new StringBuilder(1024);
				int length = remote.Capacity;
				// length is the buffer size in characters. Any non-zero result, for example for a
				// drive that is not mapped, leaves the path as it was.
				if (WNetGetConnection(path.Substring(0, 2), remote, ref length) != 0) return path;
				// With Z: mapped to "\\srv\share\", "Z:\doc\a.txt" becomes
				// "\\srv\share\doc\a.txt". Trailing separators of the remote name are trimmed so
				// that exactly one remains, taken from the rest of the path.
				return remote.ToString().TrimEnd(Separators) + path.Substring(2);
			}
			catch
			{
				return path;
			}
		}

		/// <summary>
		/// フォルダをWindows Searchの範囲のパス（file:のURL）に変換します。
		/// </summary>
		/// <param name="dir">フォルダパス</param>
		/// <returns>範囲のパス（変換できない場合は空文字）</returns>
		public static string ConvertFromDirToMSFileScopePath(string dir)
		{
			try
			{
				if (string.IsNullOrEmpty(dir)) return string.Empty;
				return new Uri(dir).AbsoluteUri;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(dir);
				return string.Empty;
			}
		}

		/// <summary>
		/// Windows Searchの範囲のパス（file:のURL）をフォルダパスに変換します。
		/// </summary>
		/// <param name="scopepath">範囲のパス</param>
		/// <param name="dir">フォルダパス</param>
		/// <returns>変換できたならTrue</returns>
		public static bool ConvertFromMSFileScopePathToDir(string scopepath, out string dir)
		{
			dir = string.Empty;
			try
			{
				if (string.IsNullOrEmpty(scopepath)) return false;
				Uri uri = new Uri(scopepath);
				// Scopes with any other scheme are rejected, and dir stays empty.
				if (uri.IsFile == false) return false;
				// A raw '#' in a folder name starts the fragment, so the fragment is put back.
				dir = uri.LocalPath + Uri.UnescapeDataString(uri.Fragment);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// 指定したパスがファイルが存在するかを返します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>ファイルが存在するならTrue</returns>
		public static bool ExistsFile(string path)
		{
			return File.Exists(path);
		}

		/// <summary>
		/// 指定したパスがフォルダが存在するかを返します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>フォルダが存在するならTrue</returns>
		public static bool ExistsFolder(string path)
		{
			return Directory.Exists(path);
		}

		/// <summary>
		/// 書き込みできないフォルダかを判定します。
		/// </summary>
		/// <param name="path">フォルダパス</param>
		/// <returns>ファイルを作成できないならTrue</returns>
		public static bool IsReadonlyFolder(string path)
		{
			try
			{
				// A random name keeps the probe from colliding with a real file, and CreateNew
				// fails rather than overwrite if it does collide.
				string testpath = Path.Combine(path, Path.GetRandomFileName());
				using (new FileStream(testpath, FileMode.CreateNew, FileAccess.Write)) { }
				File.Delete(testpath);
				return false;
			}
			catch
			{
				// Any failure counts as read-only, including a folder that does not exist or a
				// probe that was created but could not be deleted.
				return true;
			}
		}

		/// <summary>
		/// ファイルが他のプロセスに使用されているかを返します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="wait">ロックが解除されるまで待つか（最大10秒）</param>
		/// <returns>使用中ならTrue</returns>
		public static bool IsFileLocked(string path, bool wait)
		{
			// With wait, the open is tried up to 21 times with 500 ms pauses between tries, about
			// 10 seconds in all, before the file is reported as locked.
			for (int i = 0; ; i++)
			{
				try
				{
					if (File.Exists(path) == false) return false;
					// Opening with FileShare.None throws an IOException while any other handle on
					// the file is open, which is what locked means here.
					using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None)) { }
					return false;
				}
				catch (IOException)
				{
					if (wait == false || i >= 20) return true;
					Thread.Sleep(500);
				}
				catch
				{
					// Other exceptions, such as denied access, are not read as a lock and give
					// false.
					return false;
				}
			}
		}

		/// <summary>
		/// ファイルサイズを取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="size">ファイルサイズ</param>
		/// <returns>成功ならTrue</returns>
		public static bool GetFileSize(string path, out long size)
		{
			size = 0;
			// Log uses this for its own file, so a failure is not logged here.
			try
			{
				// A missing file returns false, with size left at 0.
				if (File.Exists(path) == false) return false;
				size = new FileInfo(path).Length;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// ファイルの更新日時を取得します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="time">更新日時（ファイルが無ければ File.GetLastWriteTime と同じ 1601/1/1、失敗時はDateTime.MinValue）</param>
		/// <returns>成功ならTrue</returns>
		public static bool GetLastWriteTime(string path, out DateTime time)
		{
			time = DateTime.MinValue;
			try
			{
				if (File.Exists(path) == false)
				{
					time = DateTime.FromFileTime(0);
					return false;
				}
				time = File.GetLastWriteTime(path);
				return true;
			}
			catch (Exception ex)
			{
				// Unlike a missing file, an exception leaves time at DateTime.MinValue and is
				// logged together with the path.
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// ファイルの更新日時を設定します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="time">更新日時</param>
		/// <returns>成功ならTrue</returns>
		public static bool SetLastWriteTime(string path, DateTime time)
		{
			try
			{
				File.SetLastWriteTime(path, time);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// ファイルの読み取り専用属性を設定または解除します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="isreadonly">読み取り専用にするならTrue</param>
		/// <returns>成功ならTrue</returns>
		public static bool SetReadonlyFileAttribute(string path, bool isreadonly)
		{
			try
			{
				FileAttributes attributes = File.GetAttributes(path);
				// Only the ReadOnly bit is changed; hidden, archive and the other attributes read
				// above are kept.
				attributes = isreadonly ? (attributes | FileAttributes.ReadOnly) : (attributes & ~FileAttributes.ReadOnly);
				File.SetAttributes(path, attributes);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// ファイルの大文字小文字を実際のファイル名に合わせます。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="result">実際の大文字小文字のパス</param>
		/// <returns>成功ならTrue</returns>
		public static bool TryRecasePath(string path, out string result)
		{
			result = path;
			try
			{
				// The path must exist as a file or a folder; otherwise result stays the input and
				// false is returned.
				if (File.Exists(path) == false && Directory.Exists(path) == false) return false;
				string parent = Path.GetDirectoryName(path);
				//■ルートはそのまま
				if (string.IsNullOrEmpty(parent)) return true;
				string recased;
				// The recursion fixes each ancestor first, so the folder listed below already has
				// its real case. A failure anywhere up the chain fails the whole call.
				if (TryRecasePath(parent, out recased) == false) return false;
				string name = Path.GetFileName(path);
				FileSystemInfo[] infos = new System.IO.DirectoryInfo(recased).GetFileSystemInfos();
				// An exact match is taken first, so in a case-sensitive folder holding "a.txt" and
				// "A.txt" the given name wins; otherwise the first case-insensitive match is used.
				FileSystemInfo info = infos.FirstOrDefault(item => item.Name == name) ?? infos.FirstOrDefault(item => string.Compare(item.Name, name, true) == 0);
				if (info == null) return false;
				result = Path.Combine(recased, info.Name);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				return false;
			}
		}

		/// <summary>
		/// 参照関係を持つファイル（SOLIDWORKS、CADSUPER）かを判定します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>参照関係を持つファイルならTrue</returns>
		public static bool IsSupportedReference(string path)
		{
			string ext = GetFileExt(path);
			// The extension from GetFileExt, dot included, is compared with each listed extension
			// without regard to case.
			return ReferenceExts.Any(support => string.Compare(ext, support, true) == 0);
		}

		/// <summary>
		/// WinMergeの実行ファイルのパスを取得します。
		/// </summary>
		/// <returns>実行ファイルのパス（インストールされていない場合は空文字）</returns>
		public static string GetWinMergePath()
		{
			try
			{
				// Current-user settings are checked before machine-wide ones, and the 32-bit
				// registry view under WOW6432Node is checked last.
				string[] keys = new string[]
				{
					@"HKEY_CURRENT_USER\Software\Thingamahoochie\WinMerge",
					@"HKEY_LOCAL_MACHINE\SOFTWARE\Thingamahoochie\WinMerge",
					@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Thingamahoochie\WinMerge"
				};
				foreach (string key in keys)
				{
					// Registry.GetValue returns null when the key is absent, so a missing key just
					// moves on to the next one.
					string path = Registry.GetValue(key, "Executable", null) as string;
					if (string.IsNullOrEmpty(path) == false) return path;
				}
				return string.Empty;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// 指定したフォルダーを作成します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>成功ならTrue（既に存在する場合もTrue）</returns>
		public static bool CreateDirectory(string path)
		{
			try
			{
				if (string.IsNullOrEmpty(path)) return false;
				// Directory.CreateDirectory also creates any missing parents and does nothing for
				// a folder that already exists.
				Directory.CreateDirectory(path);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 指定したフォルダを削除します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="recursive">配下のファイルとフォルダも削除するか</param>
		/// <returns>成功ならTrue（存在しない場合もTrue）</returns>
		public static bool DeleteDirectory(string path, bool recursive)
		{
			try
			{
				if (Directory.Exists(path) == false) return true;
				if (recursive)
				{
					//■読み取り専用のファイルも削除できるように属性を解除
					foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
					{
						// Only files are reset; the attributes of the subfolders themselves are
						// left as they are.
						File.SetAttributes(file, FileAttributes.Normal);
					}
				}
				// Without recursive, a folder that still has content throws, and the call returns
				// false.
				Directory.Delete(path, recursive);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 指定したファイルを削除します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="wait">使用中のファイルのロックが解除されるまで待つか</param>
		/// <returns>成功ならTrue（存在しない場合もTrue）</returns>
		public static bool DeleteFile(string path, bool wait)
		{
			try
			{
				if (File.Exists(path) == false) return true;
				if (wait)
				{
					// Waits up to about 10 seconds for the lock to clear. The result is not
					// checked, so a file still in use makes File.Delete throw and the call return
					// false.
					IsFileLocked(path, true);
				}
				//■読み取り専用でも削除できるように属性を解除
				File.SetAttributes(path, FileAttributes.Normal);
				File.Delete(path);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// ファイルの名前を変更します。既存の変更先は上書きします。
		/// </summary>
		/// <param name="src">変更元ファイルパス</param>
		/// <param name="dest">変更先ファイルパス</param>
		/// <returns>成功したならTrue</returns>
		public static bool RenameFile(string src, string dest)
		{
			try
			{
				if (File.Exists(src) == false) return false;
				// A change of letter case only must not delete the source itself.
				if (Equal(src, dest) == false && DeleteFile(dest, false) == false) return false;
				// File.Move does not overwrite, which is why an existing destination is deleted
				// just above.
				File.Move(src, dest);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(src);
				Log.WriteLine(dest);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// ファイルの移動を行います。既存の移動先は上書きします。
		/// </summary>
		/// <param name="src">移動元ファイルパス</param>
		/// <param name="dest">移動先ファイルパス</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功したならTrue</returns>
		public static bool MoveFile(string src, string dest, BackgroundWorker bgworker)
		{
			try
			{
				if (File.Exists(src) == false) return false;
				//■ディレクトリの生成
				string dirpath = GetParentPath(dest);
				// A dest with no separator gives an empty parent, which CreateDirectory rejects,
				// so the move fails.
				if (Directory.Exists(dirpath) == false && CreateDirectory(dirpath) == false) return false;
				//■既存ファイルを削除
				if (Equal(src, dest) == false && DeleteFile(dest, false) == false) return false;
				//■同じドライブなら名前の変更で移動
				if (string.Compare(GetDriveName(src), GetDriveName(dest), true) == 0)
				{
					// Comparing roots without case also treats two paths on the same UNC share as
					// one drive, since GetDriveName returns "\\srv\share" for both.
					File.Move(src, dest);
					return true;
				}
				//■別のドライブならコピーしてから移動元を削除
				if (CopyFile(src, dest, bgworker) == false) return false;
				// The source is deleted only after a full copy; a cancelled or failed copy returns
				// false and leaves the source in place.
				return DeleteFile(src, false);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(src);
				Log.WriteLine(dest);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// ファイルのコピーを行います。既存のコピー先は上書きします。
		/// </summary>
		/// <param name="src">コピー元パス</param>
		/// <param name="dest">コピー先パス</param>
		/// <param name="bgworker">バックグラウンドワーカ</param>
		/// <returns>成功したならTrue</returns>
		public static bool CopyFile(string src, string dest, BackgroundWorker bgworker)
		{
			try
			{
				//■ディレクトリの生成
				string dirpath = GetParentPath(dest);
				// The same parent-folder rule as in MoveFile applies, so a dest without a
				// separator cannot be copied.
				if (Directory.Exists(dirpath) == false && CreateDirectory(dirpath) == false) return false;

				// FileShare.ReadWrite lets the source be copied while another process has it open
				// for writing.
				using (FileStream srcstream = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					//■読み取り専用の既存ファイルも上書きできるように属性を解除
					if (File.Exists(dest))
					{
						File.SetAttributes(dest, FileAttributes.Normal);
					}
					// FileMode.Create truncates an existing dest, so a shorter source leaves no
					// old bytes behind.
					using (FileStream deststream = new FileStream(dest, FileMode.Create, FileAccess.Write))
					{
						// The length is read once before copying, so progress is measured against
						// the size at that moment.
						long filesize = srcstream.Length;
						long copiedbytes = 0;
						byte[] buffer = new byte[1024 * 1024 * 1]; // 1MB
						while (true)
						{
							// Cancellation is checked before each 1 MB block, and only when the
							// worker supports it. The partial dest is closed before it is deleted,
							// because the open handle would block the deletion.
							if (bgworker != null && bgworker.WorkerSupportsCancellation && bgworker.CancellationPending)
							{
								//■ファイルクローズ
								deststream.Close();

								//■ファイルのロールバック
								DeleteFile(dest, false);
								return false;
							}
							int read = srcstream.Read(buffer, 0, buffer.Length);
							// Read returns 0 only at the end of the stream; an empty source leaves
							// the loop at once and yields an empty dest with no progress report.
							if (read == 0) break;
							deststream.Write(buffer, 0, read);
							copiedbytes += read;
							// With 4 MB in all and 3 MB copied, 1000 * 3145728 / 4194304 = 750;
							// multiplying first keeps the integer division from dropping to 0.
							if (bgworker != null && bgworker.WorkerReportsProgress && filesize > 0)
							{
								// Progress is reported in tenths of a percent (0-1000).
								bgworker.ReportProgress(Convert.ToInt32((1000 * copiedbytes) / filesize));
							}
						}
					}
				}
				//■更新日時と属性をコピー元に合わせる
				File.SetLastWriteTime(dest, File.GetLastWriteTime(src));
				// Attributes are applied last, after both streams are closed, so a read-only
				// source makes the dest read-only only once nothing more is written to it.
				File.SetAttributes(dest, File.GetAttributes(src));
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(src);
				Log.WriteLine(dest);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Windowsのダイアログを表示してファイルのコピーを行います。
		/// </summary>
		/// <param name="src">コピー元パス</param>
		/// <param name="dest">コピー先パス</param>
		/// <returns>成功したならTrue（キャンセルされた場合はFalse）</returns>
		public static bool CopyFileWithUI(string src, string dest)
		{
			try
			{
				// The shell's copy dialogs are shown; when the user cancels, an
				// OperationCanceledException is raised, which ends in the catch and a false
				// result.
				Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(src, dest, Microsoft.VisualBasic.FileIO.UIOption.AllDialogs);
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(src);
				Log.WriteLine(dest);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// 指定したURLからファイルをダウンロードします。
		/// </summary>
		/// <param name="url">URL</param>
		/// <param name="localpath">ダウンロード先パス</param>
		/// <returns>成功ならTrue</returns>
		public static bool DownloadFile(string url, string localpath)
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					// WebClient.DownloadFile overwrites an existing local file; on failure, the
					// exception is logged with the URL only.
					client.DownloadFile(url, localpath);
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(url);
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// オブジェクトをXMLファイルに保存します。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="type">オブジェクトの型</param>
		/// <param name="obj">保存するオブジェクト</param>
		/// <param name="message">エラーメッセージ</param>
		/// <returns>成功ならTrue</returns>
		public static bool SaveXmlFile(string path, Type type, object obj, out string message)
		{
			message = string.Empty;
			try
			{
				//■ディレクトリの生成
				string dirpath = GetParentPath(path);
				if (Directory.Exists(dirpath) == false && CreateDirectory(dirpath) == false)
				{
					// The message is set here directly because CreateDirectory reports its own
					// error through Error.Message, not through this out parameter.
					message = string.Format("{0} を作成できませんでした。", dirpath);
					return false;
				}
				XmlSerializer serializer = new XmlSerializer(type);
				// append set to false overwrites an existing file, and Encoding.UTF8 writes a byte
				// order mark at the start.
				using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
				{
					serializer.Serialize(writer, obj);
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// XMLファイルからオブジェクトを読み込みます。
		/// </summary>
		/// <param name="path">パス</param>
		/// <param name="type">オブジェクトの型</param>
		/// <param name="obj">読み込んだオブジェクト（ファイルが無い時、失敗時は変更しない）</param>
		/// <param name="message">エラーメッセージ</param>
		/// <returns>成功、またはファイルが無ければTrue</returns>
		public static bool LoadXmlFile(string path, Type type, ref object obj, out string message)
		{
			message = string.Empty;
			try
			{
				// 初回起動：ファイルが無ければ既定値のまま
				if (File.Exists(path) == false) return true;
				XmlSerializer serializer = new XmlSerializer(type);
				// StreamReader detects a byte order mark and otherwise reads UTF-8, which matches
				// what SaveXmlFile writes.
				using (StreamReader reader = new StreamReader(path))
				{
					// obj is assigned only after Deserialize returns, so a file that fails to
					// parse leaves the caller's object untouched.
					obj = serializer.Deserialize(reader);
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Log.WriteLine(path);
				message = ex.Message;
				return false;
			}
		}
	}
}
