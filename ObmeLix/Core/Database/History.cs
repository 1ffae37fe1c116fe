/*
 * Stores and reads file revision history through SQL on MASTER, REVISION and their side tables,
 * using the parameterized helpers of SQLDatabase. AddMaster gives a file its MASTER row.
 * AddRevision then numbers revisions per file, and restores, branches, references, text and
 * comparisons are linked by the MASTER and REVISION IDs. Deletes clear the side tables before the
 * main row, and most readers turn a failed query into an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;

namespace ObmeLix.Core.Database
{
    /// <summary>
    /// Revision history of files: MASTER holds one row a file, REVISION one row a revision, with
    /// RESTOREREV and REFERREV for restores and references. This class is the local history
    /// database (Const.HistoryDatabase); Mutex adds the file-management tables to the same set.
    /// </summary>
    public class History : SQLDatabase
    {
        /// <summary>REVISION の列（GetRevisions の並び）</summary>
        internal const string RevisionColumns = "REVISION.ID, REVISION.NUMBER, REVISION.TYPE, REVISION.DATE, REVISION.PATH, REVISION.USERNAME, REVISION.COMMENT, REVISION.SIZE, RESTOREREV.SOURCE";

        /// <summary>
        /// The parameterless constructor opens the local SQLite history file, while subclasses pass
        /// their own connection through the protected constructor.
        /// </summary>
        public History()
            : this(CreateConnect(DatabaseType.eSQLite, Const.HistoryDatabase, null, false, null, null))
        { }

        protected History(SQLConnect connect)
            : base(connect)
        { }

        public virtual bool CreateTable()
        {
            // Tables are created in order, and && stops at the first failure, so later tables are
            // not tried. An existing table counts as success.
            return CreateTable("MASTER", connect.SQLQueryCreateMaster)
                && CreateTable("REVISION", connect.SQLQueryCreateRevision)
                && CreateTable("BRANCHREV", connect.SQLQueryCreateBranch)
                && CreateTable("RESTOREREV", connect.SQLQueryCreateRestore)
                && CreateTable("FILETEXT", connect.SQLQueryCreateFileText)
                && CreateTable("FILECOMPARE", connect.SQLQueryCreateCompare)
                && CreateTable("FILEEXCLUDE", connect.SQLQueryCreateExclude)
                && CreateTable("REFERREV", connect.SQLQueryCreateReferRev)
                && CreateTable("INDEXDIRECTORY", connect.SQLQueryCreateIndexDirectory);
        }

        /// <summary>
        /// 履歴ファイルの保存先フォルダー
        /// </summary>
        public virtual string GetBackupRoot(string path)
        {
            return TLSetting.System.HistoryBackupPath;
        }

        #region MASTER

        public long GetMasterID(string path)
        {
            // A missing row gives null, which becomes 0, so 0 means there is no master for that
            // path.
            return Convert.ToInt64(Scalar("SELECT ID FROM MASTER WHERE PATH = @p0", path) ?? 0L);
        }

        public long AddMaster(string path)
        {
            long id = GetMasterID(path);
            // An existing row is reused, so calling this twice for one path returns the same ID
            // rather than adding a second row.
            if (id != 0)
                return id;
            // New rows start with an empty hash, status eNone and no user. The ID is then read
            // back by path rather than taken from the insert.
            Execute("INSERT INTO MASTER(PATH, BACKUPHASH, STATUS, USERNAME) VALUES(@p0, @p1, @p2, NULL)", path, new byte[0], (int)MutexStatus.eNone);
            return GetMasterID(path);
        }

        public MutexStatus GetMasterStatus(string serverpath, out string userName)
        {
            userName = string.Empty;
            var rows = Query("SELECT STATUS, USERNAME FROM MASTER WHERE PATH = @p0", serverpath);
            if (rows == null || rows.Count == 0)
                return MutexStatus.eNone;
            // A null USERNAME becomes an empty string, and a missing row returns eNone with an
            // empty user.
            userName = rows[0][1] as string ?? string.Empty;
            return (MutexStatus)Convert.ToInt32(rows[0][0]);
        }

        public bool SetMasterStatus(long id, MutexStatus status, string userName)
        {
            return Execute("UPDATE MASTER SET STATUS = @p0, USERNAME = @p1 WHERE ID = @p2", (int)status, userName, id) > 0;
        }

        /// <summary>
        /// Rows (ID, PATH, STATUS, USERNAME) of the files under the folder.
        /// </summary>
        public List<object[]> GetMasters(string folder)
        {
            // Matching is by prefix. The folder gets a trailing separator, so C:\a matches C:\a\x
            // but not C:\ab. LIKE wildcards in the path are escaped with the dialect's escape
            // clause.
            return Query("SELECT ID, PATH, STATUS, USERNAME FROM MASTER WHERE PATH LIKE @p0" + connect.EscapeChar,
                connect.EscapePath(PathIO.AddLastSeparator(folder)) + "%") ?? new List<object[]>();
        }

        public bool DeleteMaster(long id)
        {
            bool ret = true;
            foreach (var table in new string[] { "REVISION", "BRANCHREV", "RESTOREREV", "FILETEXT", "FILECOMPARE", "REFERREV" })
            {
                // Every side table is tried even after a failure. ret records whether any delete
                // errored, and zero deleted rows still count as success.
                ret = Execute(string.Format("DELETE FROM {0} WHERE MASTER = @p0", table), id) >= 0 && ret;
            }
            // The MASTER row goes last, and deleting zero rows still returns true.
            return Execute("DELETE FROM MASTER WHERE ID = @p0", id) >= 0 && ret;
        }

        #endregion
        #region REVISION

        /// <summary>
        /// Rows of RevisionColumns, oldest first.
        /// </summary>
        public List<object[]> GetRevisions(long master)
        {
            // The LEFT JOIN keeps revisions that were not restores, and for those the SOURCE
            // column is null.
            return Query("SELECT " + RevisionColumns + " FROM REVISION LEFT JOIN RESTOREREV ON RESTOREREV.REVISION = REVISION.ID WHERE REVISION.MASTER = @p0 ORDER BY REVISION.NUMBER", master)
                ?? new List<object[]>();
        }

        public long AddRevision(long master, WatcherChangeTypes type, DateTime date, string path, string username, string comment, long size)
        {
            // The next number is one past the file's highest. A file with no revisions gets 1,
            // because MAX yields null, which is read as 0.
            long number = Convert.ToInt64(Scalar("SELECT MAX(NUMBER) FROM REVISION WHERE MASTER = @p0", master) ?? 0L) + 1;
            if (Execute("INSERT INTO REVISION(MASTER, NUMBER, TYPE, DATE, PATH, USERNAME, COMMENT, SIZE) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                master, number, (int)type, date, path, username, comment, size) <= 0)
                return 0;
            // The dialect's last-ID query takes its table name as @p0. A failed insert or an empty
            // result gives 0.
            return Convert.ToInt64(Scalar(connect.SQLQueryGetLastAddedID.Replace("@tablename", "@p0"), "REVISION") ?? 0L);
        }

        public bool AddRestore(long master, long revision, long source)
        {
            return Execute("INSERT INTO RESTOREREV(MASTER, REVISION, SOURCE) VALUES(@p0, @p1, @p2)", master, revision, source) > 0;
        }

        public bool AddBranch(long master, long revision, long branch)
        {
            return Execute("INSERT INTO BRANCHREV(MASTER, REVISION, BRANCH) VALUES(@p0, @p1, @p2)", master, revision, branch) > 0;
        }

        public bool AddReference(long master, long revision, long refmaster, long refrevision)
        {
            return Execute("INSERT INTO REFERREV(MASTER, REVISION, REFMASTER, REFREVISION) VALUES(@p0, @p1, @p2, @p3)", master, revision, refmaster, refrevision) > 0;
        }

        /// <summary>
        /// Rows (REFMASTER path, REFREVISION) of the files the revision referenced.
        /// </summary>
        public List<object[]> GetReferences(long revision)
        {
            return Query("SELECT MASTER.PATH, REFERREV.REFREVISION FROM REFERREV INNER JOIN MASTER ON MASTER.ID = REFERREV.REFMASTER WHERE REFERREV.REVISION = @p0", revision)
                ?? new List<object[]>();
        }

        /// <summary>
        /// Paths of the files whose last revision references the file.
        /// </summary>
        public List<string> GetUsedPaths(long refmaster)
        {
            // Only references from each referring file's newest revision count, taken as the
            // highest REVISION.ID of that file. DISTINCT drops a repeat when a path references the
            // file twice.
            var rows = Query("SELECT DISTINCT MASTER.PATH FROM REFERREV INNER JOIN MASTER ON MASTER.ID = REFERREV.MASTER WHERE REFERREV.REFMASTER = @p0 AND REFERREV.REVISION = (SELECT MAX(REVISION.ID) FROM REVISION WHERE REVISION.MASTER = REFERREV.MASTER)", refmaster);
            return rows?.Select(row => (string)row[0]).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Paths of the branch copies made from the revision.
        /// </summary>
        public List<string> GetBranchPaths(long revision)
        {
            var rows = Query("SELECT MASTER.PATH FROM BRANCHREV INNER JOIN MASTER ON MASTER.ID = BRANCHREV.BRANCH WHERE BRANCHREV.REVISION = @p0", revision);
            return rows?.Select(row => (string)row[0]).ToList() ?? new List<string>();
        }

        /// <summary>
        /// IDs of the revisions whose file text (FILETEXT) contains the text.
        /// </summary>
        public List<long> SearchFileText(long master, string text)
        {
            // The text is escaped and wrapped in %, so a % or _ inside it matches literally.
            var rows = Query("SELECT DISTINCT REVISION FROM FILETEXT WHERE MASTER = @p0 AND VALUE LIKE @p1" + connect.EscapeChar, master, "%" + connect.EscapeValue(text) + "%");
            return rows?.Select(row => Convert.ToInt64(row[0])).ToList() ?? new List<long>();
        }

        /// <summary>
        /// リビジョンと前のリビジョンの比較結果（FILECOMPARE）
        /// </summary>
        public List<TLDiffText> GetCompares(long master, long revision)
        {
            var rows = Query("SELECT STATUS, TEXTDATA, BINDATA FROM FILECOMPARE WHERE MASTER = @p0 AND REVISION = @p1", master, revision);
            return rows?.Select(row => new TLDiffText(Convert.ToInt64(row[0]), row[1] as string, row[2])).ToList() ?? new List<TLDiffText>();
        }

        public bool AddCompares(long master, long revision, IEnumerable<TLDiffText> texts)
        {
            // Existing comparisons for the revision are replaced, not added to. All stops
            // inserting at the first failure and returns false, and the earlier inserts stay in
            // place.
            Execute("DELETE FROM FILECOMPARE WHERE MASTER = @p0 AND REVISION = @p1", master, revision);
            return texts.All(text => Execute("INSERT INTO FILECOMPARE(MASTER, REVISION, STATUS, TEXTDATA, BINDATA) VALUES(@p0, @p1, @p2, @p3, @p4)", master, revision, (int)text.Status, text.Text, text.Data as byte[]) > 0);
        }

        public bool DeleteRevision(long id)
        {
            // Restore links are removed both where this revision was restored and where it served
            // as the source.
            bool ret = Execute("DELETE FROM RESTOREREV WHERE REVISION = @p0 OR SOURCE = @p0", id) >= 0;
            foreach (var table in new string[] { "REFERREV", "FILETEXT", "FILECOMPARE" })
            {
                ret = Execute(string.Format("DELETE FROM {0} WHERE REVISION = @p0", table), id) >= 0 && ret;
            }
            // Unlike DeleteMaster, here the revision row itself must exist: zero deleted rows
            // returns false.
            return Execute("DELETE FROM REVISION WHERE ID = @p0", id) > 0 && ret;
        }

        /// <summary>
        /// 全ファイルの最終リビジョンを取得
        /// </summary>
        public bool GetLastRevisions(ref List<Revision> list)
        {
            var rows = Query("SELECT PATH FROM MASTER ORDER BY PATH");
            if (rows == null)
                return false;
            foreach (var row in rows)
            {
                // A HistoryManager is created for each path with this instance's runtime type.
                // Files whose load fails or that have no last revision are skipped, and the rest
                // are added in path order.
                var manager = new HistoryManager(GetType());
                if (manager.Load((string)row[0]) && manager.LastRevision != null)
                {
                    list.Add(manager.LastRevision);
                }
            }
            return true;
        }

        #endregion
    }
}
