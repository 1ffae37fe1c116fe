/*
 * Forwards file-management queries from COM callers to TLLibMutex and TLLibHistory. One TLLibMutex
 * instance lives as long as the object, while ExistIndex builds a new TLLibHistory on every call.
 * Each method moves the library's typed out-values into the COM signature, boxing arrays as object
 * and widening the int status to long.
 */
using System.Runtime.InteropServices;
using TLServerLib;

namespace ObmeLix.Interface
{
	/// <summary>
	/// SOLIDWORKSアドインにファイル管理の状態を返すサーバー (TLLibMutex と TLLibHistory.ExistIndex)
	/// </summary>
	[Guid("4C0E7660-3D73-4337-969F-D39002A6D859")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ZallevelObmeLix.TLServer")]
	public class TLServer : ITLServer
	{
		/// <summary>
		/// One instance for the server's life, so the paths GetStatusType resolves stay cached.
		/// </summary>
		private TLLibMutex mutex = new TLLibMutex();

		public void ExistIndex(string FilePath, out bool pRetVal)
		{
			// A fresh TLLibHistory is made for each call, so no history state is carried between
			// calls.
			pRetVal = new TLLibHistory().ExistIndex(FilePath);
		}

		public void IsCheckout(string FilePath, bool CurrentUser, out bool pRetVal)
		{
			pRetVal = this.mutex.IsCheckout(FilePath, CurrentUser);
		}

		public void GetRootFolders(out object pNames, out object pServers, out object pLocals, out bool pRetVal)
		{
			string[] names, servers, locals;
			// pRetVal comes straight from TLLibMutex, and the three arrays are boxed whatever it
			// returned.
			pRetVal = this.mutex.GetRootFolders(out names, out servers, out locals);
			pNames = names;
			pServers = servers;
			pLocals = locals;
		}

		public void ServerToLocal(string ServerPath, out string pLocalPath)
		{
			this.mutex.ServerToLocal(ServerPath, out pLocalPath);
		}

		public void LocalToServer(string LocalPath, out string pServerPath)
		{
			this.mutex.LocalToServer(LocalPath, out pServerPath);
		}

		public void GetStatusType(string FilePath, out long type, out bool pRetVal)
		{
			int status;
			pRetVal = this.mutex.GetStatusType(FilePath, out status);
			// The int status is widened to long to fit the interface signature, and no value is
			// lost.
			type = status;
		}

		public void GetSubFiles(string FileFolderPathPath, out object pSubItems)
		{
			string[] files;
			// Only the out array reaches the caller; GetSubFiles' own result, if any, is not
			// passed on.
			this.mutex.GetSubFiles(FileFolderPathPath, out files);
			pSubItems = files;
		}

		public void GetSubFolders(string FolderPath, out object pSubItems)
		{
			string[] folders;
			this.mutex.GetSubFolders(FolderPath, out folders);
			pSubItems = folders;
		}

		public void Connected(out bool rRetVal)
		{
			rRetVal = this.mutex.Connected();
		}

		public void GetKeyDates(string[] filepath, out object key, out object locals, out object modified, out object size, out object usersnames)
		{
			string[] keys, localpaths, modifieds, users;
			long[] sizes;
			// The five outputs are boxed separately, and the sizes stay a long array.
			this.mutex.GetKeyDates(filepath, out keys, out localpaths, out modifieds, out sizes, out users);
			key = keys;
			locals = localpaths;
			modified = modifieds;
			size = sizes;
			usersnames = users;
		}

		public void GetSubFoldersEx(string FileFolderPathPath, out object pSubItems, out object pTypes)
		{
			string[] folders;
			int[] types;
			this.mutex.GetSubFoldersEx(FileFolderPathPath, out folders, out types);
			pSubItems = folders;
			pTypes = types;
		}

		public void IsUsedFTP(string Path, out bool pRetVal)
		{
			pRetVal = this.mutex.IsUsedFTP(Path);
		}
	}
}
