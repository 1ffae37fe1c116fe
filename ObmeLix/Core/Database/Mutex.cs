/*
 * Keeps the file-management data in a database and adds it to the history tables it inherits from
 * History. The default constructor builds the connection from the application settings. The second
 * constructor takes the connection values directly. CreateTable adds MANAGEMENT, SETTING and
 * LINKEDFILE after the inherited tables. Settings are written as an upsert keyed by the
 * DatabaseSetting value. Exclude patterns are replaced as a whole set. Managed roots travel as
 * object arrays whose element order follows ManagementColumns.
 */
using System.Collections.Generic;
using System.Linq;

using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;

namespace ObmeLix.Core.Database
{
    /// <summary>
    /// File-management database: the history tables of History plus MANAGEMENT (the managed root
    /// folders), SETTING and LINKEDFILE, on the dialect the settings name. FILEEXCLUDE holds the
    /// exclude patterns of file management.
    /// </summary>
    public class Mutex : History
    {
        /// <summary>MANAGEMENT の列（MutexRoot の object[] の並び）</summary>
        private const string ManagementColumns = "ID, NAME, SERVERPATH, FTP, BACKUPPATH, USERNAME, PASSWORD, LOCALPATH, COMMENT, HASH";

        /// <summary>
        /// Reads all six connection values from TLSetting.System, including the already decrypted
        /// password, and passes them on to the explicit constructor.
        /// </summary>
        public Mutex()
            : this(TLSetting.System.MutexDBType, TLSetting.System.MutexDataSource, TLSetting.System.MutexInitialCatalog,
                  TLSetting.System.MutexIntegratedSecurity, TLSetting.System.MutexUserID, TLSetting.System.MutexDecryptPassword)
        { }

        public Mutex(DatabaseType type, string dataSource, string initialCatalog, bool integratedSecurity, string userID, string password)
            : base(CreateConnect(type, dataSource, initialCatalog, integratedSecurity, userID, password))
        { }

        public override bool CreateTable()
        {
            // The && chain short-circuits, so the first table that fails to create stops the rest
            // from being attempted, and false is returned.
            return base.CreateTable()
                && CreateTable("MANAGEMENT", connect.SQLQueryCreateManagement)
                && CreateTable("SETTING", connect.SQLQueryCreateSetting)
                && CreateTable("LINKEDFILE", connect.SQLQueryCreateLinkedFile);
        }

        public override string GetBackupRoot(string path)
        {
            // Gives null when FindRoot finds no managed root containing the path, or when that
            // root's BackupPath is null.
            return MutexDirManager.FindRoot(path)?.BackupPath;
        }

        #region SETTING

        public bool GetSettingValue(DatabaseSetting setting, out string value)
        {
            // The scalar is cast with as, so a missing row, a DBNull or a non-string value all
            // leave value null and the method returns false.
            value = Scalar("SELECT VALUE FROM SETTING WHERE ID = @p0", (int)setting) as string;
            return value != null;
        }

        public bool SetSettingValue(DatabaseSetting setting, string value)
        {
            // Tries an update first and falls back to an insert only when no row was affected. For
            // example, a setting that has never been stored updates 0 rows, so it is then inserted
            // with its ID.
            if (Execute("UPDATE SETTING SET VALUE = @p0 WHERE ID = @p1", value, (int)setting) > 0)
                return true;
            return Execute("INSERT INTO SETTING(ID, VALUE) VALUES(@p0, @p1)", (int)setting, value) > 0;
        }

        #endregion
        #region FILEEXCLUDE, LINKEDFILE

        /// <summary>
        /// 除外パターン（1行1パターン、PATH）
        /// </summary>
        public bool GetExcludes(out List<string> list)
        {
            var rows = Query("SELECT PATH FROM FILEEXCLUDE");
            // When Query fails and returns null, list is still set to an empty list rather than
            // null. The return value is what tells the caller the query failed.
            list = rows?.Select(row => (string)row[0]).ToList() ?? new List<string>();
            return rows != null;
        }

        public bool SetExcludes(IEnumerable<string> patterns)
        {
            // Only a negative result counts as a failed delete, so clearing an already empty table
            // (0 rows) still goes on to the inserts.
            if (Execute("DELETE FROM FILEEXCLUDE") < 0)
                return false;
            bool ret = true;
            foreach (var pattern in patterns)
            {
                // Execute comes before && ret, so every pattern is still inserted after an earlier
                // failure. The result is false if any insert affected no row.
                ret = Execute("INSERT INTO FILEEXCLUDE(PATH) VALUES(@p0)", pattern) > 0 && ret;
            }
            return ret;
        }

        /// <summary>
        /// 拡張子対応リスト（EXT1, EXT2）
        /// </summary>
        public bool GetLinkedFiles(out List<StringPair> list)
        {
            var rows = Query("SELECT EXT1, EXT2 FROM LINKEDFILE");
            list = rows?.Select(row => new StringPair((string)row[0], (string)row[1])).ToList() ?? new List<StringPair>();
            return rows != null;
        }

        #endregion
        #region MANAGEMENT

        /// <summary>
        /// 管理フォルダーの一覧（ManagementColumns の並び）
        /// </summary>
        public List<object[]> GetRoots()
        {
            // Each returned array holds the ManagementColumns values in that order, and the rows
            // are sorted by ID. A failed query passes through as whatever Query returns.
            return Query("SELECT " + ManagementColumns + " FROM MANAGEMENT ORDER BY ID");
        }

        /// <summary>
        /// An ID of 0 adds the root, any other ID updates it.
        /// </summary>
        public bool SaveRoot(object[] values)
        {
            // values[0] is the ID, and it must be convertible to a 64-bit integer.
            var id = System.Convert.ToInt64(values[0]);
            if (id == 0)
            {
                // Skip(1) maps values[1] through values[9] onto @p0 through @p8, so the array
                // needs all ten ManagementColumns entries. ID is omitted, so the database supplies
                // it.
                return Execute("INSERT INTO MANAGEMENT(NAME, SERVERPATH, FTP, BACKUPPATH, USERNAME, PASSWORD, LOCALPATH, COMMENT, HASH) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    values.Skip(1).ToArray()) > 0;
            }
            // The same nine values fill @p0 through @p8, and the converted ID is appended as @p9
            // for the WHERE clause. An ID with no matching row updates nothing and returns false.
            return Execute("UPDATE MANAGEMENT SET NAME = @p0, SERVERPATH = @p1, FTP = @p2, BACKUPPATH = @p3, USERNAME = @p4, PASSWORD = @p5, LOCALPATH = @p6, COMMENT = @p7, HASH = @p8 WHERE ID = @p9",
                values.Skip(1).Concat(new object[] { id }).ToArray()) > 0;
        }

        #endregion
    }
}
