/*
 * Base for the databases. It keeps one dialect connection and runs every statement through Run,
 * which binds values as @p0, @p1, ... and hands the command to a callback under
 * SQLConnect.ExecuteCommand. Execute, Scalar and Query differ only in their callback and in how
 * they signal failure: -1, null and null. It also creates tables on demand and reads and rewrites
 * the INDEXDIRECTORY folder lists.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using ObmeLix.Common;

namespace ObmeLix.Core.Database
{
    /// <summary>
    /// Base of the database classes (Mutex, History, Search): it holds the dialect's connection and
    /// runs SQL with its values as parameters @p0, @p1, ... through SQLConnect.ExecuteCommand.
    /// </summary>
    public abstract class SQLDatabase : IDisposable
    {
        /// <summary>
        /// This object owns the connection, and Dispose disposes it.
        /// </summary>
        protected readonly SQLConnect connect;

        protected SQLDatabase(SQLConnect connect)
        {
            this.connect = connect;
        }

        /// <summary>
        /// データベースタイプに合わせた接続を作成
        /// </summary>
        protected static SQLConnect CreateConnect(DatabaseType type, string dataSource, string initialCatalog, bool integratedSecurity, string userID, string password)
        {
            // Any type other than eSQLServer falls back to SQLite, and null strings become empty.
            SQLConnect connect = type == DatabaseType.eSQLServer ? (SQLConnect)new SQLServer() : new SQLite();
            connect.DataSource = dataSource ?? string.Empty;
            connect.InitialCatalog = initialCatalog ?? string.Empty;
            connect.IntegratedSecurity = integratedSecurity;
            connect.UserID = userID ?? string.Empty;
            connect.Password = password ?? string.Empty;
            return connect;
        }

        public void Dispose()
        {
            connect.Dispose();
        }

        /// <summary>
        /// Runs the DDL of one table when the table does not exist yet.
        /// </summary>
        protected bool CreateTable(string table, string[] queries)
        {
            // A null answer is treated as failure, so no DDL runs against a database that cannot
            // be queried.
            bool? created = ExistTable(table);
            if (created == null)
                return false;
            if (created == true)
                return true;
            foreach (var query in queries)
            {
                // The DDL runs in list order and stops at the first failed statement, and any
                // earlier statements stay applied.
                if (Execute(query) < 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Whether the table exists, or null when the database cannot answer.
        /// </summary>
        protected bool? ExistTable(string table)
        {
            object created = Scalar(connect.SQLQueryIsCreated.Replace("@name", "@p0"), table);
            // The dialect query yields 1 or 0, so any nonzero value means the table exists.
            return created == null ? (bool?)null : Convert.ToInt32(created) != 0;
        }

        /// <summary>
        /// 対象・除外フォルダーの取得（INDEXDIRECTORY）
        /// </summary>
        public bool GetManageFolders(ManageType type, out List<StringPair> list)
        {
            var rows = Query("SELECT PATH, VALUE FROM INDEXDIRECTORY WHERE TYPE = @p0", (int)type);
            // A null VALUE becomes an empty string. On a failed query the list is empty and the
            // method returns false.
            list = rows?.Select(row => new StringPair((string)row[0], row[1] as string ?? string.Empty)).ToList() ?? new List<StringPair>();
            return rows != null;
        }


        /// <summary>
        /// 対象・除外フォルダーの保存（INDEXDIRECTORY）
        /// </summary>
        public bool SetManageFolders(IEnumerable<StringPair> includes, IEnumerable<StringPair> excludes)
        {
            // All rows are replaced: the table is cleared first, so two empty lists leave it
            // empty.
            if (Execute("DELETE FROM INDEXDIRECTORY") < 0)
                return false;
            bool ret = true;
            foreach (var item in includes.Select(pair => new { pair, type = ManageType.eInclude }).Concat(excludes.Select(pair => new { pair, type = ManageType.eExclude })))
            {
                // Includes are written before excludes. A failed insert does not stop later ones,
                // but it makes the result false.
                ret = Execute("INSERT INTO INDEXDIRECTORY(PATH, VALUE, TYPE) VALUES(@p0, @p1, @p2)", item.pair.Key, item.pair.Value, (int)item.type) > 0 && ret;
            }
            return ret;
        }

        protected int Execute(string sql, params object[] values)
        {
            // The count is boxed so it meets Run's class constraint, and a null from a failed run
            // becomes -1.
            return Run(sql, values, command => (object)command.ExecuteNonQuery()) is int count ? count : -1;
        }

        protected object Scalar(string sql, params object[] values)
        {
            // A null scalar is mapped to DBNull, so a failed run (null) and a NULL result both end
            // as null, and callers cannot tell them apart.
            object result = Run(sql, values, command => command.ExecuteScalar() ?? DBNull.Value);
            return result == DBNull.Value ? null : result;
        }

        /// <summary>
        /// Returns the rows with DBNull turned into null, or null when the query cannot run.
        /// </summary>
        protected List<object[]> Query(string sql, params object[] values)
        {
            // Positional values become named parameters: for (path, 5) the names are @p0 and @p1.
            return Query(sql, values.Select((value, index) => new KeyValuePair<string, object>("@p" + index, value)));
        }

        protected List<object[]> Query(string sql, IEnumerable<KeyValuePair<string, object>> values)
        {
            return Run(sql, values, command =>
            {
                var rows = new List<object[]>();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        // Each row's values are copied into their own array, with DBNull entries
                        // replaced by null.
                        rows.Add(Array.ConvertAll(row, value => value == DBNull.Value ? null : value));
                    }
                }
                return rows;
            });
        }

        private T Run<T>(string sql, object[] values, Func<DbCommand, T> action) where T : class
        {
            return Run(sql, values.Select((value, index) => new KeyValuePair<string, object>("@p" + index, value)), action);
        }

        /// <summary>
        /// Runs the SQL with named parameters, as the search conditions write them.
        /// </summary>
        protected T Run<T>(string sql, IEnumerable<KeyValuePair<string, object>> values, Func<DbCommand, T> action) where T : class
        {
            return connect.ExecuteCommand<T>(null, command =>
            {
                // No command means no connection: the retry ends with null.
                if (command == null)
                    return null;
                command.CommandText = sql;
                command.CommandTimeout = SQLConnect.Timeout;
                foreach (var value in values)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = value.Key;
                    // A null value is sent as DBNull, so it binds as SQL NULL.
                    parameter.Value = value.Value ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                return action(command);
            });
        }
    }
}
