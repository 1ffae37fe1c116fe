using System.Collections.Generic;

using ObmeLix.Common;
using ObmeLix.Setting;

namespace ObmeLix.Core.Database
{
    /// <summary>
    /// The own search index (SQLite file at SystemSettingData.IndexDatabasePath): its MASTER of
    /// indexed files and INDEXDIRECTORY, the folders included in and excluded from the index.
    /// </summary>
    public class Search : SQLDatabase
    {
        public Search()
            : base(CreateConnect(DatabaseType.eSQLite, TLSetting.System.IndexDatabasePath, null, false, null, null))
        { }

        public bool CreateTable()
        {
            return CreateTable("MASTER", connect.SQLQueryCreateIndexMaster)
                && CreateTable("INDEXDIRECTORY", connect.SQLQueryCreateIndexDirectory);
        }

        /// <summary>
        /// 索引済みファイルと最終更新日時（Ticks）
        /// </summary>
        public Dictionary<string, long> GetIndexDates()
        {
            var dates = new Dictionary<string, long>(System.StringComparer.OrdinalIgnoreCase);
            (Query("SELECT PATH, DATE FROM MASTER") ?? new List<object[]>()).ForEach(row => dates[(string)row[0]] = row[1] == null ? 0 : System.Convert.ToInt64(row[1]));
            return dates;
        }

        public bool SetIndexDate(string path, long ticks)
        {
            if (Execute("UPDATE MASTER SET DATE = @p0 WHERE PATH = @p1", ticks, path) > 0)
                return true;
            return Execute("INSERT INTO MASTER(PATH, DATE) VALUES(@p0, @p1)", path, ticks) > 0;
        }

        public bool DeleteIndex(string path)
        {
            return Execute("DELETE FROM MASTER WHERE PATH = @p0", path) >= 0;
        }
    }
}
