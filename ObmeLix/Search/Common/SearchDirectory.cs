using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLix.Common;

namespace ObmeLix.Search.Common
{
	//検索対象フォルダ
	public class SearchDirectory
	{
		public string Dir = string.Empty;   //対象フォルダ
		public bool SubFolder = true;   //サブフォルダ内カードが対象かどうか

		public SearchDirectory()
		{

		}

		public SearchDirectory(string dir, bool subfolder)
		{
			this.Dir = dir;
			this.SubFolder = subfolder;
		}

		#region 検索条件生成
		public string GetWindowsSearchQuery()
		{
			if (string.IsNullOrEmpty(this.Dir)) return string.Empty;

			// Mapped network drives are rewritten to UNC form before the scope is built.
			var path = PathIO.IsRemoteDrive(this.Dir) ? PathIO.ConvertRemoteDriveToUNC(this.Dir) : this.Dir;
			if (string.IsNullOrEmpty(path)) return string.Empty;

			//https://docs.microsoft.com/en-us/windows/win32/search/-search-3x-wds-extidx-directory
			//https://docs.microsoft.com/en-us/windows/win32/search/-search-3x-wds-extidx-scope
			//"SCOPE" will return items in the current selected scope (e.g., the path selection in the search page dialog)
			//"DIRECTORY" come from the root of the crawl scope, recursively iterate down
			var key = this.SubFolder ? "SCOPE" : "DIRECTORY";
			// Backslashes become slashes and single quotes are doubled to stay inside the literal:
			// C:\Bob's becomes file:C:/Bob''s.
			return string.Format("{0}='file:{1}'", key, path.Replace(@"\", "/").Replace(@"'", @"''")).Trim();
		}

		//自前DBクエリー文字列（path指定）
		public string GetOwnSearchQuery(bool logical, ref Dictionary<string, string> props)
		{
			var propname = "dir" + this.GetHashCode().ToString();
			// For example, C:\Docs becomes C:\Docs\*.
			props[propname] = PathIO.AddLastSeparator(this.Dir) + "*"; //sqlのWHEREに渡す値は %を含めエスケープ済みなので２重にエスケープしない 後ろに\をつけないと、同音文字や全角半角文字のファイルパスも拾う
			// Several folders are joined with OR.
			return (logical ? " OR " : "") + string.Format(@"MASTER.PATH LIKE @{0}", propname);
		}

		//WindowsSearchのFROM文字列を取得（リモートUNCファイルなら、サーバ名指定する）
		public string GetFromQuery()
		{
			var cat = String.Empty;
			if (PathIO.IsUncPath(this.Dir))
			{
				// A UNC path queries the index on that server.
				cat = string.Format("\"{0}\".SystemIndex", PathIO.GetServerNameForUNC(this.Dir));
			}
			else
			{
				if (PathIO.IsRemoteDrive(this.Dir))
				{
					// サーバ名が別になる場合はリモートにWindowsSearchがかかる（時間がかかる＆先方にインデックスサーバがないと結果が返ってこない）
					cat = string.Format("\"{0}\".SystemIndex", PathIO.GetServerNameForUNC(PathIO.ConvertRemoteDriveToUNC(this.Dir)));
				}
				else
				{
					cat = "SystemIndex";
				}
			}

			return cat;
		}
		#endregion
	}
}
