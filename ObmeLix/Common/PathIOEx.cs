/*
 * Lists files or folders under a folder, with an optional exclusion predicate and optional descent
 * into subfolders, and checks that every managed root's server folder exists. GetFiles and
 * GetFolders differ only in the flag they pass to the shared recursive Get. Get logs a failure,
 * records its message in Error.Message and reports it as null.
 */
using System;
using System.IO;
using System.Linq;

using ObmeLix.Core.Manager;

namespace ObmeLix.Common
{
    /// <summary>
    /// PathIO の拡張：除外条件付きのファイル・フォルダー一覧と、管理フォルダーの接続確認
    /// </summary>
    public static class PathIOEx
    {
        /// <summary>
        /// 管理フォルダーの共有フォルダーがすべて存在するか確認します。
        /// </summary>
        /// <param name="errorpaths">存在しない共有フォルダー（改行区切り）</param>
        public static bool ExistRootFolders(out string errorpaths)
        {
            // Collects the ServerPath of each root whose folder is missing, one per line. When all
            // are present, or there are no roots, the string is empty and the method returns true.
            errorpaths = string.Join(Environment.NewLine, MutexDirManager.Roots.Where(root => !PathIO.ExistsFolder(root.ServerPath)).Select(root => root.ServerPath));
            return string.IsNullOrEmpty(errorpaths);
        }

        /// <summary>
        /// フォルダー内のファイルを取得します。
        /// </summary>
        /// <param name="folder">フォルダー</param>
        /// <param name="exclude">除外するパスならTrueを返す条件（null可）</param>
        /// <param name="recursive">サブフォルダーも含めるか</param>
        /// <returns>ファイルのパス（取得できない場合はnull）</returns>
        public static string[] GetFiles(string folder, Func<string, bool> exclude, bool recursive)
        {
            return Get(folder, exclude, recursive, false);
        }

        /// <summary>
        /// フォルダー内のフォルダーを取得します。
        /// </summary>
        public static string[] GetFolders(string folder, Func<string, bool> exclude, bool recursive)
        {
            return Get(folder, exclude, recursive, true);
        }

        private static string[] Get(string folder, Func<string, bool> exclude, bool recursive, bool folders)
        {
            try
            {
                if (!PathIO.ExistsFolder(folder)) return null;
                var items = folders ? Directory.GetDirectories(folder) : Directory.GetFiles(folder);
                // A null exclude keeps every item.
                var result = items.Where(path => exclude == null || !exclude(path)).ToList();
                if (recursive)
                {
                    // An excluded folder is not entered.
                    foreach (var sub in Directory.GetDirectories(folder).Where(path => exclude == null || !exclude(path)))
                    {
                        // A subfolder that is missing or fails contributes nothing instead of
                        // aborting the listing, while the top-level call still returns null on its
                        // own failure.
                        result.AddRange(Get(sub, exclude, true, folders) ?? new string[0]);
                    }
                }
                return result.ToArray();
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                // The caller sees only null, so Error.Message keeps the text of the last failure.
                Error.Message = ex.Message;
                return null;
            }
        }
    }
}
