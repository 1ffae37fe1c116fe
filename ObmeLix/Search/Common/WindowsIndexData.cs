/*
 * Reads and edits the crawl scope of the Windows Search system index through its COM interfaces.
 * getCatalog creates the search manager from its class id and opens the SystemIndex catalog.
 * GetLocalFolders walks the non-default scope rules and returns the paths of those that include,
 * or those that exclude, folders. RemoveLocalFolders uses that list to choose between removing a
 * folder's rule and adding an exclusion, then saves. The two folder methods log exceptions, record
 * them in Error.Exception, and return an empty list or false instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Search.Interop;
using System.ServiceProcess;
using ObmeLix.Common;

namespace ObmeLix.Search.Common
{
	public class WindowsIndexData
	{
		public WindowsIndexData()
		{
		}

		public IEnumerable<string> GetLocalFolders(bool include=true)
		{
			List<string> directories = new List<string>();

			try
			{
				var cat = getCatalog();
				if (cat == null)
					return directories;

				ISearchCrawlScopeManager scopeMgr = cat.GetCrawlScopeManager();
				if (scopeMgr == null)
					return directories;

				IEnumSearchScopeRules scopeRules = scopeMgr.EnumerateScopeRules();
				if (scopeRules == null)
					return directories;

				uint ulFetched = 0;
				CSearchScopeRule sr;
				do
				{
					// Rules are fetched one at a time, and the loop stops as soon as no rule comes
					// back.
					scopeRules.Next(1, out sr, ref ulFetched);
					if (sr == null)
					{
						break;
					}

					if (sr.IsDefault == 0)
					{ //デフォルトのスコープは含まない
						// include true keeps rules that add folders to the index; false keeps
						// rules that exclude them.
						if (sr.IsIncluded != 0 == include)
						{// 検索対象フォルダ
							string path;
							if (GetScopeRulePath(sr, out path))
							{
								directories.Add(path);
							}
						}
					}

				} while (sr != null);  // Next()でsrにnullが入ってくる場合があるので、whileではここで抜ける

				return directories;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex);
				Error.Exception = ex;
				return directories;
			}
		}

		public bool RemoveLocalFolders(string folderpath)
		{
			try
			{
				if (string.IsNullOrEmpty(folderpath))
					return false;

				var cat = getCatalog();
				if (cat == null)
					return false;

				ISearchCrawlScopeManager scopeMgr = cat.GetCrawlScopeManager();
				if (scopeMgr == null)
					return false;

				string path = "file:///" + folderpath.TrimEnd(new char[] { '\\' });

				//親フォルダがインデックス対象にある場合
				if (GetLocalFolders(true).Any(scopepath => PathIO.IsSubFolder(scopepath, folderpath) && PathIO.Equal(scopepath, folderpath) == false))
				{
					//インデックス除外対象として追加
					scopeMgr.AddHierarchicalScope(path, 0, 0, 1);
				}
				else
				{
					//同等の行（フォルダ）の項目を削除
					scopeMgr.RemoveScopeRule(path);
				}
				// Changes are written only by SaveAll. An exception at any step returns false
				// instead.
				scopeMgr.SaveAll();

				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex);
				Error.Exception = ex;
				return false;
			}
		}

		//検索対象フォルダパスを返す
		private bool GetScopeRulePath(CSearchScopeRule scope, out string path)
		{
			path = string.Empty;
			try
			{
				if (scope == null)
					return false;

				var uri = scope.PatternOrURL;
				if (string.IsNullOrEmpty(uri))
					return false;

				var u = new Uri(uri);
				// The fragment is appended again because a '#' in a folder name is parsed as a URI
				// fragment and dropped from LocalPath.
				var str = u.LocalPath + Uri.UnescapeDataString(u.Fragment);
				if (str.EndsWith(@"\"))
				{
					str = str.TrimEnd(new char[] { '\\' }); //パス表記が違ってしまうので
				}
				path = str;
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return false;
			}
		}

		public ISearchCatalogManager getCatalog()
		{
			var manager = (CSearchManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("7D096C5F-AC08-4F1F-BEB7-5C22C517CE39")));
			return manager.GetCatalog("SystemIndex");
		}

		//windows検索サービスが有効かどうか確認する
		private bool IsRunningWindowsSearchService()
		{
			// WSearch is first looked up among the installed services, so a machine without it
			// returns false before Status is read.
			int idx = Array.FindIndex(ServiceController.GetServices(), s => string.Compare(s.ServiceName, "WSearch", true) == 0);
			if (idx < 0)
				return false;

			using (ServiceController sc = new ServiceController("WSearch"))
			{
				if (sc.Status == ServiceControllerStatus.Running)
				{
					return true;
				}
			}
			return false;
		}
	}
}
