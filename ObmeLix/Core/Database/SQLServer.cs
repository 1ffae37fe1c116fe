/*
 * Adapts the SQLConnect base to SQL Server. It builds a connection string from the inherited
 * settings and opens a SqlConnection into the shared connection field. It supplies T-SQL forms of
 * escaping, row limiting and collation, and gives an ordered array of DDL statements for each
 * table, plus scalar probe queries. Most members catch exceptions, log them, and return false or
 * their input unchanged instead of throwing.
 */
using System;
using System.Data.SqlClient;
using System.ComponentModel;

using ObmeLix.Common;

namespace ObmeLix.Core.Database
{
    /// <summary>
    /// SQL Server dialect of SQLConnect; each member below overrides a base member with T-SQL
    /// specific text or behaviour.
    /// </summary>
    public class SQLServer : SQLConnect
    {
        #region 基本

        // データベースタイプ
        public override DatabaseType Type { get { return DatabaseType.eSQLServer; } }

        #endregion
        #region 接続

        // 接続文字列
        protected override string ConnectionString
        {
            get {
                // Every builder value comes from the inherited connection settings; ConnectTimeout
                // is in seconds, so Timeout is taken as a count of seconds.
                var builder = new SqlConnectionStringBuilder() {
                    DataSource = DataSource,
                    IntegratedSecurity = IntegratedSecurity,
                    InitialCatalog = InitialCatalog,
                    ConnectTimeout = Timeout
                };
                // With integrated security the Windows account signs in, so UserID and Password
                // are left out of the string entirely rather than sent empty.
                if (!IntegratedSecurity) {
                    builder.UserID = UserID;
                    builder.Password = Password;
                }
                return builder.ToString();
            }
        }

        // 接続オープン
        public override bool Open()
        {
            try {
                // Dispose runs before a new SqlConnection is assigned to the shared connection
                // field, so every call to Open starts from the base's disposed state.
                Dispose();
                // In the forms designer no connection is created or opened, and the result is left
                // to IsOpened.
                if (LicenseManager.UsageMode != LicenseUsageMode.Designtime) {
                    connection = new SqlConnection();
                    if (connection == null)
                        return false;

                    // An empty or null DataSource leaves the new connection unopened with no
                    // connection string, and IsOpened then decides the result.
                    if (!string.IsNullOrEmpty(DataSource)) {
                        connection.ConnectionString = ConnectionString;
                        connection.Open();
                    }
                }
                // The result is read back from the base's IsOpened rather than assumed true after
                // connection.Open.
                return IsOpened;
            }
            catch (Exception e) {
                // The full exception, including the stack trace, goes to the log, while only the
                // short message is kept in Error.Message for the caller to show.
                Log.WriteLine(e.ToString());
                Error.Message = e.Message;
                return false;
            }
        }

        // テキストのエスケープ
        public override string EscapePath(string text)
        {
            try {
                // Paths get the same wildcard bracketing and lowercasing as values. If that fails,
                // the original text is returned unescaped.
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
                // The match is exact and case-sensitive: "select * ..." or "SELECT\n..." is
                // returned without a limit. A null sql throws inside the try and comes back as
                // null.
                if (!sql.StartsWith("SELECT "))
                    return sql;

                // TOP is inserted right after the seven-character keyword. For example, count 10
                // and "SELECT * FROM MASTER" give "SELECT TOP 10 * FROM MASTER".
                return sql.Insert("SELECT ".Length, string.Format("TOP {0} ", count));
            }
            catch (Exception e) {
                Log.WriteLine(e.ToString());
                return sql;
            }
        }

        #endregion
        #region 機能

        // SQL文の値のエスケープ
        public override string EscapeValue(string value)
        {
            try {
                // Each LIKE wildcard is wrapped in brackets, and "[" must be replaced first. If
                // "%" were done first, its "[%]" would become "[[]%]". Example: "A_b%" gives
                // "a[_]b[%]" after lowercasing. A null value throws and is returned as null.
                return value.Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]").ToLower();
            }
            catch (Exception e) {
                Log.WriteLine(e.ToString());
                return value;
            }
        }

        // SQL文のエスケープ文字
        public override string EscapeChar
        {
            // Bracket escaping in EscapeValue needs no ESCAPE clause, so there is no escape
            // character to give.
            get { return string.Empty; }
        }

        // SQL文の大文字小文字を区別しない指定
        public override string NocaseChar
        {
            // Appended to comparisons to make them case-insensitive and accent-sensitive through
            // the Japanese_CI_AS collation.
            get { return "COLLATE Japanese_CI_AS"; }
        }

        #endregion
        #region 設計

        // MASTER テーブル作成クエリ文
        public override string[] SQLQueryCreateMaster
        {
            // The statements are in run order: the table first, then its two indexes. PATH is
            // unique and case-insensitive but kana- and width-sensitive (CI_AS_KS_WS), while
            // USERNAME compares case-sensitively (CS). ID is an identity starting at 1, step 1.
            get { return new string[] {
                @"CREATE TABLE [dbo].[MASTER](
	                    [ID] [bigint] IDENTITY(1,1) NOT NULL,
	                    [PATH] [nvarchar](400) COLLATE Japanese_CI_AS_KS_WS NOT NULL,
	                    [BACKUPHASH] [image] NOT NULL,
	                    [STATUS] [int] NOT NULL,
	                    [USERNAME] [nvarchar](45) COLLATE Japanese_CS_AS_KS_WS NULL,
                     CONSTRAINT [PK_MASTER] PRIMARY KEY CLUSTERED 
                    (
	                    [ID] ASC
                    ) ON [PRIMARY],
                     CONSTRAINT [IX_MASTER_PATH] UNIQUE NONCLUSTERED 
                    (
	                    [PATH] ASC
                    ) ON [PRIMARY]
                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_MASTER_PAHT_STATUS_USERNAME] ON [dbo].[MASTER]
                    (
	                    [PATH] ASC,
	                    [STATUS] ASC,
	                    [USERNAME] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_MASTER_PATH_STATUS] ON [dbo].[MASTER]
                    (
	                    [PATH] ASC,
	                    [STATUS] ASC
                    ) ON [PRIMARY]",
            }; }
        }

        // REVISION テーブル作成クエリ文
        public override string[] SQLQueryCreateRevision
        {
            // This gives nine statements: the table, then eight nonclustered indexes. MASTER and
            // the other link columns are plain bigints with no foreign key, so the schema does not
            // check references. COMMENT and USERNAME are nvarchar(max), and only PATH uses the
            // kana- and width-sensitive collation.
            get { return new string[] {
                @"CREATE TABLE [dbo].[REVISION](
	                    [ID] [bigint] IDENTITY(1,1) NOT NULL,
	                    [MASTER] [bigint] NOT NULL,
	                    [NUMBER] [int] NOT NULL,
	                    [TYPE] [int] NOT NULL,
	                    [DATE] [datetime] NOT NULL,
	                    [PATH] [nvarchar](400) COLLATE Japanese_CI_AS_KS_WS NOT NULL,
	                    [USERNAME] [nvarchar](max) COLLATE Japanese_CS_AS_KS_WS NULL,
	                    [COMMENT] [nvarchar](max) COLLATE Japanese_CI_AS NULL,
	                    [SIZE] [bigint] NULL,
                     CONSTRAINT [PK_REVISION] PRIMARY KEY CLUSTERED 
                    (
	                    [ID] ASC
                    ) ON [PRIMARY]
                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_REVISION_DATE] ON [dbo].[REVISION]
                    (
	                    [DATE] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_REVISION_ID_DATE] ON [dbo].[REVISION]
                    (
	                    [ID] ASC,
	                    [DATE] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_REVISION_ID_MASTER_PATH_DATE] ON [dbo].[REVISION]
                    (
	                    [ID] ASC,
	                    [MASTER] ASC,
	                    [PATH] ASC,
	                    [DATE] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_REVISION_ID_MASTER_TYPE] ON [dbo].[REVISION]
                    (
	                    [ID] ASC,
	                    [MASTER] ASC,
	                    [TYPE] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_REVISION_ID_MASTER] ON [dbo].[REVISION]
                    (
	                    [ID] ASC,
	                    [MASTER] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_REVISION_ID_TYPE] ON [dbo].[REVISION]
                    (
	                    [ID] ASC,
	                    [TYPE] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_REVISION_MASTER] ON [dbo].[REVISION]
                    (
	                    [MASTER] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_REVISION_PATH] ON [dbo].[REVISION]
                    (
	                    [PATH] ASC
                    ) ON [PRIMARY]",
            }; }
        }

        // BRANCH テーブル作成クエリ文
        public override string[] SQLQueryCreateBranch
        {
            // BRANCHREV has no primary key or unique constraint, so the schema itself accepts
            // duplicate MASTER/REVISION/BRANCH rows. Its three indexes cover lookups by branch, by
            // master and by master plus revision.
            get { return new string[] {
                @"CREATE TABLE [dbo].[BRANCHREV](
	                    [MASTER] [bigint] NOT NULL,
	                    [REVISION] [bigint] NOT NULL,
	                    [BRANCH] [bigint] NOT NULL
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_BRANCHREV_BRANCH] ON [dbo].[BRANCHREV]
                    (
	                    [BRANCH] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_BRANCHREV_MASTER] ON [dbo].[BRANCHREV]
                    (
	                    [MASTER] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_BRANCHREV_MASTER_REVISION] ON [dbo].[BRANCHREV]
                    (
	                    [MASTER] ASC,
	                    [REVISION] ASC
                    ) ON [PRIMARY]",
            }; }
        }

        // RESTORE テーブル作成クエリ文
        public override string[] SQLQueryCreateRestore
        {
            // RESTOREREV has the same keyless shape as BRANCHREV, with SOURCE in place of BRANCH
            // and indexed on its own.
            get { return new string[] {
                @"CREATE TABLE [dbo].[RESTOREREV](
	                    [MASTER] [bigint] NOT NULL,
	                    [REVISION] [bigint] NOT NULL,
	                    [SOURCE] [bigint] NOT NULL
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_RESTOREREV_MASTER] ON [dbo].[RESTOREREV]
                    (
	                    [MASTER] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_RESTOREREV_MASTER_REVISION] ON [dbo].[RESTOREREV]
                    (
	                    [MASTER] ASC,
	                    [REVISION] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_RESTOREREV_SOURCE] ON [dbo].[RESTOREREV]
                    (
	                    [SOURCE] ASC
                    ) ON [PRIMARY]",
            }; }
        }

        // MANAGEMENT テーブル作成クエリ文
        public override string[] SQLQueryCreateManagement
        {
            // There is a single statement here, because both unique constraints are declared
            // inline. This means two rows can never share a LOCALPATH or a SERVERPATH, compared
            // case-insensitively. PASSWORD and HASH are binary image columns and may be NULL.
            get { return new string[] {
                @"CREATE TABLE [dbo].[MANAGEMENT](
	                    [ID] [bigint] IDENTITY(1,1) NOT NULL,
	                    [NAME] [nvarchar](max) COLLATE Japanese_CS_AS_KS_WS NOT NULL,
	                    [SERVERPATH] [nvarchar](450) COLLATE Japanese_CI_AS_KS_WS NOT NULL,
	                    [FTP] [nvarchar](max) COLLATE Japanese_CS_AS_KS_WS NULL,
	                    [BACKUPPATH] [nvarchar](450) COLLATE Japanese_CI_AS_KS_WS NOT NULL,
	                    [USERNAME] [nvarchar](max) COLLATE Japanese_CS_AS_KS_WS NULL,
	                    [PASSWORD] [image] NULL,
	                    [LOCALPATH] [nvarchar](450) COLLATE Japanese_CI_AS_KS_WS NOT NULL,
	                    [COMMENT] [nvarchar](max) COLLATE Japanese_CI_AS NULL,
	                    [HASH] [image] NULL,
                     CONSTRAINT [PK_MANAGEMENT] PRIMARY KEY CLUSTERED 
                    (
	                    [ID] ASC
                    ) ON [PRIMARY],
                     CONSTRAINT [IX_MANAGEMENT_LOCALPATH] UNIQUE NONCLUSTERED 
                    (
	                    [LOCALPATH] ASC
                    ) ON [PRIMARY],
                     CONSTRAINT [IX_MANAGEMENT_SERVERPATH] UNIQUE NONCLUSTERED 
                    (
	                    [SERVERPATH] ASC
                    ) ON [PRIMARY]
                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]",
            }; }
        }

        // FILETEXT テーブル作成クエリ文
        public override string[] SQLQueryCreateFileText
        {
            // FILETEXT holds name/value text per master and revision. NAME is limited to 400
            // characters and indexed both alone and with MASTER, and VALUE is an unindexed
            // nvarchar(max).
            get { return new string[] {
                @"CREATE TABLE [dbo].[FILETEXT](
	                    [MASTER] [bigint] NOT NULL,
	                    [REVISION] [bigint] NOT NULL,
	                    [NAME] [nvarchar](400) COLLATE Japanese_CI_AS_KS_WS NOT NULL,
	                    [VALUE] [nvarchar](max) COLLATE Japanese_CI_AS NULL
                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_FILETEXT_MASTER] ON [dbo].[FILETEXT]
                    (
	                    [MASTER] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_FILETEXT_MASTER_NAME] ON [dbo].[FILETEXT]
                    (
	                    [MASTER] ASC,
	                    [NAME] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_FILETEXT_MASTER_REVISION] ON [dbo].[FILETEXT]
                    (
	                    [MASTER] ASC,
	                    [REVISION] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_FILETEXT_NAME] ON [dbo].[FILETEXT]
                    (
	                    [NAME] ASC
                    ) ON [PRIMARY]",
            }; }
        }

        // FILECOMPARE テーブル作成クエリ文
        public override string[] SQLQueryCreateCompare
        {
            // Each row can carry text in TEXTDATA or binary in BINDATA, and both are nullable.
            // Lookups are indexed by master and by master plus revision.
            get { return new string[] {
                @"CREATE TABLE [dbo].[FILECOMPARE](
	                    [MASTER] [bigint] NOT NULL,
	                    [REVISION] [bigint] NOT NULL,
	                    [STATUS] [int] NOT NULL,
	                    [TEXTDATA] [nvarchar](max) COLLATE Japanese_CI_AS NULL,
	                    [BINDATA] [image] NULL
                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_FILECOMPARE_MASTER] ON [dbo].[FILECOMPARE]
                    (
	                    [MASTER] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_FILECOMPARE_MASTER_REVISION] ON [dbo].[FILECOMPARE]
                    (
	                    [MASTER] ASC,
	                    [REVISION] ASC
                    ) ON [PRIMARY]",
            }; }
        }

        // FILEEXCLUDE テーブル作成クエリ文
        public override string[] SQLQueryCreateExclude
        {
            // TEMP is a nullable int, indexed together with PATH next to the PATH-only index.
            get { return new string[] {
                @"CREATE TABLE [dbo].[FILEEXCLUDE](
	                    [PATH] [nvarchar](400) COLLATE Japanese_CI_AS_KS_WS NOT NULL,
	                    [TEMP] [int] NULL
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_FILEEXCLUDE_PATH] ON [dbo].[FILEEXCLUDE]
                    (
	                    [PATH] ASC
                    ) ON [PRIMARY]",

                @"CREATE NONCLUSTERED INDEX [IX_FILEEXCLUDE_PATH_TEMP] ON [dbo].[FILEEXCLUDE]
                    (
	                    [PATH] ASC,
	                    [TEMP] ASC
                    ) ON [PRIMARY]",
            }; }
        }

        // SETTING テーブル作成クエリ文
        public override string[] SQLQueryCreateSetting
        {
            // ID is not an identity, so whoever inserts chooses each key, and the primary key
            // rejects duplicates. VALUE is required and compared case-sensitively.
            get { return new string[] {
                @"CREATE TABLE [dbo].[SETTING](
	                    [ID] [bigint] NOT NULL,
	                    [VALUE] [nvarchar](max) COLLATE Japanese_CS_AS_KS_WS NOT NULL,
                     CONSTRAINT [PK_SETTING] PRIMARY KEY CLUSTERED 
                    (
	                    [ID] ASC
                    ) ON [PRIMARY]
                    ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]"
            }; }
        }

        // REFERREV テーブル作成クエリ文
        public override string[] SQLQueryCreateReferRev
        {
            // REFREVISION has no NOT NULL, so a reference may name a master without a revision.
            // Both indexes lead with the referring side and end with REFMASTER.
            get { return new string[] {
                @"CREATE TABLE [dbo].[REFERREV](
                        [MASTER] [bigint] NOT NULL,
                        [REVISION] [bigint] NOT NULL,
	                    [REFMASTER] [bigint] NOT NULL,
	                    [REFREVISION] [bigint],
                    ) ON [PRIMARY]"
                ,
                @"CREATE NONCLUSTERED INDEX [IX_REFERREV_MASTER_REFMASTER] ON [dbo].[REFERREV]
                    (
	                    [MASTER] ASC,
	                    [REFMASTER] ASC
                    ) ON [PRIMARY]"
                ,
                @"CREATE NONCLUSTERED INDEX [IX_REFERREV_REVISION_REFMASTER] ON [dbo].[REFERREV]
                    (
	                    [REVISION] ASC,
	                    [REFMASTER] ASC
                    ) ON [PRIMARY]"
            }; }
        }

        // LINKEDFILE テーブル作成クエリ文
        public override string[] SQLQueryCreateLinkedFile
        {
            // LINKEDFILE pairs two extension strings with no key, and only EXT1 is indexed.
            get { return new string[] {
                @"CREATE TABLE [dbo].[LINKEDFILE](
	                    [EXT1] [nvarchar](400) COLLATE Japanese_CI_AS_KS_WS NOT NULL,
	                    [EXT2] [nvarchar](400) COLLATE Japanese_CI_AS_KS_WS NOT NULL,
                    ) ON [PRIMARY]"
                ,
                @"CREATE NONCLUSTERED INDEX [IX_LINKEDFILE_EXT1] ON [dbo].[LINKEDFILE]
                    (
                        [EXT1] ASC
                    ) ON [PRIMARY]"
            }; }
        }

        // INDEXDIRECTORY テーブル作成クエリ文
        public override string[] SQLQueryCreateIndexDirectory
        {
            // This returns an empty array, so this dialect defines no statements for the
            // INDEXDIRECTORY table.
            get { return new string[] {}; }
        }

        // テーブルの作成確認クエリ文
        public override string SQLQueryIsCreated
        {
            // OBJECT_ID returns NULL for an unknown name, so the query returns 1 when the object
            // named by the @name parameter exists and 0 otherwise.
            get { return "IF OBJECT_ID(@name) IS NOT NULL SELECT 1 ELSE SELECT 0"; }
        }

        // 指定テーブルの指定カラムの存在確認クエリ文
        public override string SQLQueryIsColumn
        {
            // COLUMNPROPERTY returns NULL when the table or column is missing. ALLOWSNULL is only
            // a property that any real column has, so the result is 1 when @column exists on
            // @table and 0 otherwise.
            get { return "IF COLUMNPROPERTY(OBJECT_ID(@table), @column, 'ALLOWSNULL') IS NOT NULL SELECT 1 ELSE SELECT 0"; }
        }

        // テーブルの直近の AUTOINCREMENT カラム値取得クエリ文
        public override string SQLQueryGetLastAddedID
        {
            // IDENT_CURRENT gives the last identity value generated for the named table in any
            // session or scope. A concurrent insert by another connection can therefore be what
            // this returns.
            get { return "SELECT IDENT_CURRENT(@tablename)"; }
        }

        // 再帰クエリ文
        public override string SQLQueryWithRecursive
        {
            // T-SQL common table expressions recurse with plain WITH; no RECURSIVE keyword is
            // added.
            get { return "WITH"; }
        }

        #endregion
    }
}
