using System;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.IO;

using ObmeLix.Common;

namespace ObmeLix.Core.Database
{
    /// <summary>
    /// SQLite dialect of SQLConnect. It supplies the connection to a database file, LIKE escaping,
    /// row limits and the DDL for every table, including the tables of the own search index.
    /// </summary>
    public class SQLite : SQLConnect
    {
        #region 基本

        // データベースタイプ
        public override DatabaseType Type { get { return DatabaseType.eSQLite; } }

        #endregion
        #region 接続

        // 接続文字列
        protected override string ConnectionString
        {
            get {
                // DataSource is the path of the database file. Server, catalog and credential
                // settings do not apply to SQLite and are left out.
                var builder = new SQLiteConnectionStringBuilder() {
                    DataSource = DataSource,
                    DefaultTimeout = Timeout
                };
                return builder.ToString();
            }
        }

        // 接続オープン
        public override bool Open()
        {
            try {
                // Releases any earlier connection before a new one is made, so calling Open again
                // replaces the old connection.
                Dispose();
                // In designer mode no connection is created, and the result depends only on
                // IsOpened.
                if (LicenseManager.UsageMode != LicenseUsageMode.Designtime) {
                    connection = new SQLiteConnection();
                    if (connection == null)
                        return false;

                    // With an empty DataSource the connection object exists but is never opened,
                    // so IsOpened decides the result.
                    if (!string.IsNullOrEmpty(DataSource)) {
                        // SQLite creates a missing database file on open, but not its folder.
                        var folder = Path.GetDirectoryName(DataSource);
                        if (!string.IsNullOrEmpty(folder))
                            Directory.CreateDirectory(folder);

                        connection.ConnectionString = ConnectionString;
                        connection.Open();
                    }
                }
                // The result comes from the connection state, not from whether Open was reached.
                return IsOpened;
            }
            catch (Exception e) {
                Log.WriteLine(e.ToString());
                // Keeps the message for the caller, since this method reports failure only as
                // false.
                Error.Message = e.Message;
                return false;
            }
        }

        // テキストのエスケープ
        public override string EscapePath(string text)
        {
            try {
                // Paths go through the same escaping as values, so they are lowercased as well. On
                // failure the original text is returned unescaped.
                return EscapeValue(text);
            }
            catch (Exception e) {
                Log.WriteLine(e.ToString());
                return text;
            }
        }

        // SQL文の取得件数制限
        public override string SQLSelectCount(int count, string sql)
        {
            try {
                // Only an exact, case-sensitive "SELECT " prefix followed by one space is limited.
                // Any other statement is returned as is, with no row limit.
                if (!sql.StartsWith("SELECT "))
                    return sql;

                // Appends LIMIT to the end of the statement. For example, count 10 and "SELECT ID
                // FROM MASTER" give "SELECT ID FROM MASTER LIMIT 10".
                return sql + string.Format(" LIMIT {0}", count);
            }
            catch (Exception e) {
                Log.WriteLine(e.ToString());
                // A null sql also ends here and returns null.
                return sql;
            }
        }

        #endregion
        #region 機能

        // SQL文の値のエスケープ
        public override string EscapeValue(string value)
        {
            try {
                // Escapes LIKE wildcards with Const.SQLITE_ESCAPE_CHAR, the character named by
                // EscapeChar. The escape character itself must be replaced first, or the ones
                // added for "%" and "_" would be escaped again. For example, "a_b%" becomes
                // "a$_b$%". The result is also lowercased. A null value throws inside the try, so
                // null is returned unchanged.
                var esc = Const.SQLITE_ESCAPE_CHAR;
                return value.Replace(esc, esc + esc).Replace("%", esc + "%").Replace("_", esc + "_").ToLower();
            }
            catch (Exception e) {
                Log.WriteLine(e.ToString());
                return value;
            }
        }

        // SQL文のエスケープ文字
        public override string EscapeChar
        {
            // Appended after a LIKE pattern, so the characters added by EscapeValue escape the
            // wildcards. SQLite's LIKE has no escape character unless one is named.
            get { return string.Format(" ESCAPE '{0}'", Const.SQLITE_ESCAPE_CHAR); }
        }

        // SQL文の大文字小文字を区別しない指定
        public override string NocaseChar
        {
            // Appended to comparisons to make them case-insensitive, whatever the column collation
            // is. NOCASE folds ASCII letters only.
            get { return "COLLATE NOCASE"; }
        }

        #endregion
        #region 設計

        // MASTER テーブル作成クエリ文
        public override string[] SQLQueryCreateMaster
        {
            // The table statement comes first because the index statements that follow refer to
            // it. PATH is unique, so one MASTER row exists per path.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS MASTER(
	                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
	                    PATH TEXT COLLATE NOCASE NOT NULL,
	                    BACKUPHASH BLOB NOT NULL,
	                    STATUS INTEGER NOT NULL,
	                    USERNAME TEXT NULL,
                     CONSTRAINT IX_MASTER_PATH UNIQUE (PATH)
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_MASTER_PAHT_STATUS_USERNAME ON MASTER
                    (
	                    PATH ASC,
	                    STATUS ASC,
	                    USERNAME ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_MASTER_PATH_STATUS ON MASTER
                    (
	                    PATH ASC,
	                    STATUS ASC
                    )",
            }; }
        }

        // REVISION テーブル作成クエリ文
        public override string[] SQLQueryCreateRevision
        {
            // Table first, then indexes. ID is an AUTOINCREMENT column, so its values come from
            // the database, not from inserts.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS REVISION(
	                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
	                    MASTER INTEGER NOT NULL,
	                    NUMBER INTEGER NOT NULL,
	                    TYPE INTEGER NOT NULL,
	                    DATE DATETIME NOT NULL,
	                    PATH TEXT COLLATE NOCASE NOT NULL,
	                    USERNAME TEXT NULL,
	                    COMMENT TEXT COLLATE NOCASE NULL,
	                    SIZE INTEGER NULL
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_REVISION_DATE ON REVISION
                    (
	                    DATE ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_REVISION_ID_DATE ON REVISION
                    (
	                    ID ASC,
	                    DATE ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_REVISION_ID_MASTER_PATH_DATE ON REVISION
                    (
	                    ID ASC,
	                    MASTER ASC,
	                    PATH ASC,
	                    DATE ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_REVISION_ID_MASTER_TYPE ON REVISION
                    (
	                    ID ASC,
	                    MASTER ASC,
	                    TYPE ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_REVISION_ID_MASTER ON REVISION
                    (
	                    ID ASC,
	                    MASTER ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_REVISION_ID_TYPE ON REVISION
                    (
	                    ID ASC,
	                    TYPE ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_REVISION_MASTER ON REVISION
                    (
	                    MASTER ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_REVISION_PATH ON REVISION
                    (
	                    PATH ASC
                    )",
            }; }
        }

        // BRANCH テーブル作成クエリ文
        public override string[] SQLQueryCreateBranch
        {
            // BRANCHREV has no primary key, so the same row may be stored more than once. Lookups
            // rely on the indexes only.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS BRANCHREV(
	                    MASTER INTEGER NOT NULL,
	                    REVISION INTEGER NOT NULL,
	                    BRANCH INTEGER NOT NULL
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_BRANCHREV_BRANCH ON BRANCHREV
                    (
	                    BRANCH ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_BRANCHREV_MASTER ON BRANCHREV
                    (
	                    MASTER ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_BRANCHREV_MASTER_REVISION ON BRANCHREV
                    (
	                    MASTER ASC,
	                    REVISION ASC
                    )",
            }; }
        }

        // RESTORE テーブル作成クエリ文
        public override string[] SQLQueryCreateRestore
        {
            // Like BRANCHREV, this table has no key. Rows are found through the MASTER, REVISION
            // and SOURCE indexes.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS RESTOREREV(
	                    MASTER INTEGER NOT NULL,
	                    REVISION INTEGER NOT NULL,
	                    SOURCE INTEGER NOT NULL
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_RESTOREREV_MASTER ON RESTOREREV
                    (
	                    MASTER ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_RESTOREREV_MASTER_REVISION ON RESTOREREV
                    (
	                    MASTER ASC,
	                    REVISION ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_RESTOREREV_SOURCE ON RESTOREREV
                    (
	                    SOURCE ASC
                    )",
            }; }
        }

        // MANAGEMENT テーブル作成クエリ文
        public override string[] SQLQueryCreateManagement
        {
            // LOCALPATH and SERVERPATH are each unique, so two entries cannot share either path.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS MANAGEMENT(
	                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
	                    NAME TEXT NOT NULL,
	                    SERVERPATH TEXT COLLATE NOCASE NOT NULL,
	                    FTP TEXT NULL,
	                    BACKUPPATH TEXT COLLATE NOCASE NOT NULL,
	                    USERNAME TEXT NULL,
	                    PASSWORD BLOB NULL,
	                    LOCALPATH TEXT COLLATE NOCASE NOT NULL,
	                    COMMENT TEXT COLLATE NOCASE NULL,
	                    HASH BLOB NULL,
                     CONSTRAINT IX_MANAGEMENT_LOCALPATH UNIQUE (LOCALPATH),
                     CONSTRAINT IX_MANAGEMENT_SERVERPATH UNIQUE (SERVERPATH)
                    )",
            }; }
        }

        // FILETEXT テーブル作成クエリ文
        public override string[] SQLQueryCreateFileText
        {
            // The table comes before its indexes. VALUE holds the whole text and is not indexed.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS FILETEXT(
	                    MASTER INTEGER NOT NULL,
	                    REVISION INTEGER NOT NULL,
	                    NAME TEXT COLLATE NOCASE NOT NULL,
	                    VALUE TEXT COLLATE NOCASE NULL
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_FILETEXT_MASTER ON FILETEXT
                    (
	                    MASTER ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_FILETEXT_MASTER_NAME ON FILETEXT
                    (
	                    MASTER ASC,
	                    NAME ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_FILETEXT_MASTER_REVISION ON FILETEXT
                    (
	                    MASTER ASC,
	                    REVISION ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_FILETEXT_NAME ON FILETEXT
                    (
	                    NAME ASC
                    )",
            }; }
        }

        // FILECOMPARE テーブル作成クエリ文
        public override string[] SQLQueryCreateCompare
        {
            // TEXTDATA and BINDATA are both nullable. A row may carry either kind of data.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS FILECOMPARE(
	                    MASTER INTEGER NOT NULL,
	                    REVISION INTEGER NOT NULL,
	                    STATUS INTEGER NOT NULL,
	                    TEXTDATA TEXT COLLATE NOCASE NULL,
	                    BINDATA BLOB NULL
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_FILECOMPARE_MASTER ON FILECOMPARE
                    (
	                    MASTER ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_FILECOMPARE_MASTER_REVISION ON FILECOMPARE
                    (
	                    MASTER ASC,
	                    REVISION ASC
                    )",
            }; }
        }

        // FILEEXCLUDE テーブル作成クエリ文
        public override string[] SQLQueryCreateExclude
        {
            // PATH is indexed but not unique, so the same path may appear more than once.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS FILEEXCLUDE(
	                    PATH TEXT COLLATE NOCASE NOT NULL,
	                    TEMP INTEGER NULL
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_FILEEXCLUDE_PATH ON FILEEXCLUDE
                    (
	                    PATH ASC
                    )",

                @"CREATE INDEX IF NOT EXISTS IX_FILEEXCLUDE_PATH_TEMP ON FILEEXCLUDE
                    (
	                    PATH ASC,
	                    TEMP ASC
                    )",
            }; }
        }

        // SETTING テーブル作成クエリ文
        public override string[] SQLQueryCreateSetting
        {
            // ID is not AUTOINCREMENT, so callers choose the key. A duplicate ID fails on the
            // primary key.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS SETTING(
	                    ID INTEGER NOT NULL,
	                    VALUE TEXT NOT NULL,
                     CONSTRAINT PK_SETTING PRIMARY KEY (ID)
                    )"
            }; }
        }

        // REFERREV テーブル作成クエリ文
        public override string[] SQLQueryCreateReferRev
        {
            // REFREVISION has no NOT NULL, so it accepts NULL.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS REFERREV(
                        MASTER INTEGER NOT NULL,
                        REVISION INTEGER NOT NULL,
	                    REFMASTER INTEGER NOT NULL,
	                    REFREVISION INTEGER
                    )"
                ,
                @"CREATE INDEX IF NOT EXISTS IX_REFERREV_MASTER_REFMASTER ON REFERREV
                    (
	                    MASTER ASC,
	                    REFMASTER ASC
                    )"
                ,
                @"CREATE INDEX IF NOT EXISTS IX_REFERREV_REVISION_REFMASTER ON REFERREV
                    (
	                    REVISION ASC,
	                    REFMASTER ASC
                    )"
            }; }
        }

        // LINKEDFILE テーブル作成クエリ文
        public override string[] SQLQueryCreateLinkedFile
        {
            // Only EXT1 is indexed, so lookups are expected to go from EXT1 to EXT2.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS LINKEDFILE(
	                    EXT1 TEXT COLLATE NOCASE NOT NULL,
	                    EXT2 TEXT COLLATE NOCASE NOT NULL
                    )"
                ,
                @"CREATE INDEX IF NOT EXISTS IX_LINKEDFILE_EXT1 ON LINKEDFILE
                    (
                        EXT1 ASC
                    )"
            }; }
        }

        // INDEXDIRECTORY テーブル作成クエリ文
        public override string[] SQLQueryCreateIndexDirectory
        {
            // One row per indexed folder. TYPE holds ManageType (eInclude 0, eExclude 1), PATH the
            // folder and VALUE the second string of the pair.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS INDEXDIRECTORY(
	                    PATH TEXT COLLATE NOCASE NOT NULL,
	                    VALUE TEXT NULL,
	                    TYPE INTEGER NOT NULL
                    )"
            }; }
        }

        // インデックス MASTER テーブル作成クエリ文
        public override string[] SQLQueryCreateIndexMaster
        {
            // The MASTER table of the own index file, one row per indexed file. DATE holds the
            // last write time in ticks. The UNIQUE constraint is SQLite's index on PATH.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS MASTER(
	                    ID INTEGER PRIMARY KEY AUTOINCREMENT,
	                    PATH TEXT COLLATE NOCASE NOT NULL,
	                    DATE INTEGER NULL,
                     CONSTRAINT IX_MASTER_PATH UNIQUE (PATH)
                    )"
            }; }
        }

        // インデックス プロパティテーブル作成クエリ文
        public override string[] GetSQLQueryCreateIndexProperty(string propName, DbType type)
        {
            try {
                // The table is named after the property's canonical name, quoted with backquotes
                // as the search queries do. VALUE keeps the value and NORMALIZE the form that the
                // search conditions compare with, both stored as the same type.
                var dataType = GetSQLiteDataType(type);
                return new string[] {
                    string.Format(@"CREATE TABLE IF NOT EXISTS `{0}`(
	                    ID INTEGER NOT NULL REFERENCES MASTER(ID),
	                    VALUE {1} NULL,
	                    NORMALIZE {1} NULL
                    )", propName, dataType),

                    string.Format(@"CREATE INDEX IF NOT EXISTS `IX_{0}_ID` ON `{0}`
                    (
	                    ID ASC
                    )", propName),

                    string.Format(@"CREATE INDEX IF NOT EXISTS `IX_{0}_NORMALIZE` ON `{0}`
                    (
	                    NORMALIZE ASC
                    )", propName),
                };
            }
            catch (Exception e) {
                Log.WriteLine(e.ToString());
                return new string[0];
            }
        }

        // インデックス 全文テーブル作成クエリ文の書式
        public override string[] SQLFormatCreateIndexFullText
        {
            // {0} is the table name. NORMALIZE is searched with LIKE, so only ID is indexed.
            get { return new string[] {
                @"CREATE TABLE IF NOT EXISTS `{0}`(
	                    ID INTEGER NOT NULL REFERENCES MASTER(ID),
	                    VALUE TEXT NULL,
	                    NORMALIZE TEXT NULL
                    )",

                @"CREATE INDEX IF NOT EXISTS `IX_{0}_ID` ON `{0}`
                    (
	                    ID ASC
                    )",
            }; }
        }

        // テーブルの作成確認クエリ文
        public override string SQLQueryIsCreated
        {
            // Returns a single row holding 1 if a table named @name exists and 0 otherwise.
            get { return "SELECT CASE WHEN EXISTS (SELECT 1 FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE) THEN 1 ELSE 0 END"; }
        }

        // 指定テーブルの指定カラムの存在確認クエリ文
        public override string SQLQueryIsColumn
        {
            // pragma_table_info yields no rows for a missing table, so 0 covers both a missing
            // table and a missing column.
            get { return "SELECT CASE WHEN EXISTS (SELECT 1 FROM pragma_table_info(@table) WHERE name = @column COLLATE NOCASE) THEN 1 ELSE 0 END"; }
        }

        // テーブルの直近の AUTOINCREMENT カラム値取得クエリ文
        public override string SQLQueryGetLastAddedID
        {
            // sqlite_sequence holds the last AUTOINCREMENT value of each table from any
            // connection. It has no row for a table that has never had an insert.
            get { return "SELECT seq FROM sqlite_sequence WHERE name = @tablename"; }
        }

        // 再帰クエリ文
        public override string SQLQueryWithRecursive
        {
            // SQLite needs the RECURSIVE keyword for a common table expression that refers to
            // itself.
            get { return "WITH RECURSIVE"; }
        }

        #endregion
        #region 内部

        // DbType から SQLite のデータ型名を取得
        private static string GetSQLiteDataType(DbType type)
        {
            // Integers, flags and dates are stored as INTEGER, dates as ticks or file times so that
            // range conditions compare numbers. Any other type is stored as TEXT.
            switch (type) {
            case DbType.Int32:
            case DbType.Int64:
            case DbType.UInt32:
            case DbType.UInt64:
            case DbType.Boolean:
            case DbType.DateTime:
                return "INTEGER";
            case DbType.Double:
                return "REAL";
            default:
                return "TEXT";
            }
        }

        #endregion
    }
}
