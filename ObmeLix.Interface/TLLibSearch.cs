/*
 * Runs a keyword search for a COM caller over the given folders and returns the hits as server
 * paths. Search engines are tried in a fixed order, and the first one that can serve the folders
 * and the property table and then succeeds supplies all the results. These are mapped through
 * MutexItem, de-duplicated without regard to case, and filtered by the mutex exclusion setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Search.Engine;

using System.Runtime.InteropServices;
using ObmeLix.Setting;

namespace ObmeLix.Interface
{
	[Guid("9E4B98CB-1E29-4EB9-9B47-22CE54715526")]
	public interface ITLLibSearch
	{
		bool Search(string[] folderpath, string keyword, string canonicalname, string columnname, bool isAcending, out string[] filelist);
		bool Connected();
	}

	[Guid("5EBDAA0F-D6EE-42C1-940B-4FCA3DA0EE88")]
    public class TLLibSearch : ITLLibSearch
	{
		public TLLibSearch()
		{
		}

        public bool Connected()
        {
            return true;
        }

		public bool Search(string[] folderpaths, string keyword, string canonicalname, string columnname, bool isAcending, out string[] filelist)
		{
			filelist = null;
			try
			{
				if (String.IsNullOrEmpty(keyword))
					return false;
				// A null array, or one whose entries are all null or empty, is rejected; one
				// non-empty entry is enough to continue.
				if (folderpaths == null || folderpaths.Any(path => String.IsNullOrEmpty(path) == false) == false)
					return false;
				
				TLSetting.Load();

				try
				{
                    HashSet<string> uniquelist = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					List<SearchEngine> engines = new List<SearchEngine>();
                    // With searching disabled, the list stays empty, the loop does nothing, and
                    // the call still returns true with an empty filelist.
                    if (TLSetting.System.SearchEnable)
                    {
                        if (TLSetting.System.OwnSearchEnable)
                        {
                            engines.Add(new SearchManagerEngine());
                        }
                        engines.Add(new WindowsSearchEngine());
                    }
                    foreach (SearchEngine engine in engines)
                    {
                        // 使用しない設定なら次
                        if (engine.Enable == false)
                            continue;

                        // 対象フォルダで検索できないなら次
                        if (engine.IsSearchable(folderpaths) == false)
                            continue;

                        // 検索対象のプロパティテーブルがなければ次
                        if (engine.CheckExistPropertyTables(canonicalname) == false)
                            continue;

                        // 検索実行失敗なら次
                        if (engine.SearchFromSWAddin(folderpaths, keyword, canonicalname, columnname, isAcending, TLSetting.System.IndexSearchCount, false) == false)
                            continue;

                        // Results become server paths. Two hits whose server paths differ only in
                        // case, such as \\srv\a\X.txt and \\srv\A\x.TXT, keep one entry.
                        engine.Results.ForEach(path => uniquelist.Add(new MutexItem(path, false).ServerPath));
                        break;
                    }

                    filelist = uniquelist
                        .Where(path => TLSetting.IsExcludeForMutex(path) == false)
                        .ToArray();
					return true;
				}
				catch (Exception ex)
				{
					Log.WriteLine(ex.ToString());
					return false;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
                Message.ShowError(ex.Message);
                return false;
			}
		}
	}
}
