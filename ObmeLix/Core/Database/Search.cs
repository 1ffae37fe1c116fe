using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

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
        // 全文テーブル（検索条件が参照する名前）
        public const string AllTextTable = "Andor.SearchManager.AllText";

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
            var dates = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            (Query("SELECT PATH, DATE FROM MASTER") ?? new List<object[]>()).ForEach(row => dates[(string)row[0]] = row[1] == null ? 0 : Convert.ToInt64(row[1]));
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
            return DeleteIndexDatas(path) && Execute("DELETE FROM MASTER WHERE PATH = @p0", path) >= 0;
        }

        /// <summary>
        /// プロパティ・全文テーブルの有無
        /// </summary>
        public bool ExistIndexProperty(string name)
        {
            return ExistTable(name) == true;
        }

        /// <summary>
        /// Indexes one file: its MASTER row, one row a property in the table named after the
        /// property, and its text in the full-text table the search conditions read. Dates are
        /// compared as file times and numbers as numbers; other values by their normalised text.
        /// </summary>
        public bool SetIndex(string path, long ticks, IEnumerable<StringPair> datas, string text)
        {
            if (!DeleteIndexDatas(path) || !SetIndexDate(path, ticks)) return false;
            bool ret = SetIndexData(path, AllTextTable, connect.SQLFormatCreateIndexFullText.Select(ddl => string.Format(ddl, AllTextTable)).ToArray(), text, connect.Normalize(text));
            foreach (var data in datas.Where(data => data.Key != Const.Properties.SearchContents))
            {
                DateTime date;
                long number;
                DbType type = DbType.String;
                object normalize = connect.Normalize(data.Value);
                if (DateTime.TryParseExact(data.Value, Const.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    type = DbType.DateTime;
                    normalize = date.ToFileTime();
                }
                else if (long.TryParse(data.Value, out number))
                {
                    type = DbType.Int64;
                    normalize = number;
                }
                ret = SetIndexData(path, data.Key, connect.GetSQLQueryCreateIndexProperty(data.Key, type), data.Value, normalize) && ret;
            }
            return ret;
        }

        private bool SetIndexData(string path, string name, string[] ddl, object value, object normalize)
        {
            if (!CreateTable(name, ddl)) return false;
            return Execute(string.Format("INSERT INTO `{0}`(ID, VALUE, NORMALIZE) SELECT ID, @p1, @p2 FROM MASTER WHERE PATH = @p0", name), path, value, normalize) > 0;
        }

        /// <summary>
        /// ファイルのプロパティ・全文を削除
        /// </summary>
        public bool DeleteIndexDatas(string path)
        {
            var tables = Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT IN ('MASTER', 'INDEXDIRECTORY', 'sqlite_sequence')");
            if (tables == null) return false;
            return tables.All(row => Execute(string.Format("DELETE FROM `{0}` WHERE ID IN (SELECT ID FROM MASTER WHERE PATH = @p0)", row[0]), path) >= 0);
        }

        /// <summary>
        /// Runs the SQL of the search conditions and returns the first column. The conditions
        /// write '*' as the wildcard of LIKE; values compared with NORMALIZE are normalised as the
        /// index stores them, folder paths escaped. count 0 returns all rows.
        /// </summary>
        public List<string> SearchIndex(string sql, Dictionary<string, string> props, int count)
        {
            // The names hold hash codes, which may be negative: each becomes @p<n>, longest first.
            var values = new List<KeyValuePair<string, object>>();
            foreach (var prop in props.OrderByDescending(prop => prop.Key.Length))
            {
                sql = sql.Replace("@" + prop.Key, "@p" + values.Count);
                values.Add(new KeyValuePair<string, object>("@p" + values.Count,
                    (prop.Key.StartsWith("dir") ? connect.EscapePath(prop.Value) : connect.Normalize(prop.Value)).Replace("*", "%")));
            }
            sql = Regex.Replace(sql, @"LIKE @p\d+", match => match.Value + connect.EscapeChar);
            return Query(count > 0 ? connect.SQLSelectCount(count, sql) : sql, values)?.Select(row => Convert.ToString(row[0])).ToList();
        }
    }
}
