/*
 * Holds the managed roots in a static array shared by every instance in the process. Load replaces
 * the array from the management table. FindRoot picks the first root that accepts a path, which is
 * how MutexItem finds its root.
 */
using System;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// 管理フォルダー（MANAGEMENT テーブル）の一覧。Load で読み込み、全プロセスで共有します。
    /// </summary>
    public class MutexDirManager
    {
        /// <summary>
        /// The array starts empty, so FindRoot returns null for every path until Load has
        /// succeeded.
        /// </summary>
        private static MutexRoot[] roots = new MutexRoot[0];

        public static MutexRoot[] Roots { get { return roots; } }

        public static bool Load()
        {
            try
            {
                using (var db = new Database.Mutex())
                {
                    var rows = db.GetRoots();
                    // A null result counts as a failure and keeps the array loaded before.
                    if (rows == null) return false;
                    // The array is replaced in one assignment, so a reader sees either the old
                    // list or the new one.
                    roots = rows.Select(row => new MutexRoot(row)).ToArray();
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
        /// パス（共有フォルダー、作業フォルダー、FTP のいずれか）を管理する管理フォルダー
        /// </summary>
        internal static MutexRoot FindRoot(string path)
        {
            // The first root in load order whose Contains accepts the path wins; null when none
            // does.
            return roots.FirstOrDefault(root => root.Contains(path));
        }

        public MutexItem GetRoot(string path)
        {
            // Instance access to the same static lookup; the root found is returned as a
            // MutexItem.
            return FindRoot(path);
        }
    }
}
