/*
 * Tests the own search index end to end: building it, keyword, range and group searches, watching
 * folders for changes, the separate indexer process, and the change history with its compare. Each
 * test instance makes a temporary folder, makes it the working directory and fills a docs
 * subfolder with two small files. Configure then resets the static TLSetting.System, so a flag set
 * by one test does not reach the next. Tests that search call Build first, which replaces the
 * static TLSetting.SearchDir and polls until the background build reports eComplete.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Remote;
using ObmeLix.Search.Common;
using ObmeLix.Search.Engine;
using ObmeLix.Setting;
using Xunit;
using HistoryDB = ObmeLix.Core.Database.History;

namespace ObmeLix.Tests
{
    /// <summary>
    /// The own search index built by SearchDirManager and searched by the engines, the indexer
    /// program, and the change history with its compare.
    /// </summary>
    public class SearchIndexTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obmelix-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string docs;

        public SearchIndexTests()
        {
            // Relative paths, such as the settings file paths from Const, then resolve inside the
            // temporary folder.
            Environment.CurrentDirectory = folder;
            docs = Directory.CreateDirectory(Path.Combine(folder, "docs")).FullName;
            // Sizes matter to the range test: "alpha beta\nsecond line\n" is 10 + 1 + 11 + 1 = 23
            // bytes and "gamma" is 5 bytes. Only a.txt contains the keyword "beta".
            File.WriteAllText(Path.Combine(docs, "a.txt"), "alpha beta\nsecond line\n");
            File.WriteAllText(Path.Combine(docs, "b.txt"), "gamma");
            Configure();
        }

        private void Configure()
        {
            // Initialize takes the field by ref and resets it to its defaults, undoing any flag
            // that earlier tests set on the shared static.
            SystemSettingData.Initialize(ref TLSetting.System);
            TLSetting.System.SearchEnable = true;
            TLSetting.System.OwnSearchEnable = true;
            TLSetting.System.IndexRoutineBuild = false;
            // The index database lives in the temporary folder, so each test starts with an empty
            // index and Dispose removes it.
            TLSetting.System.IndexDatabasePath = Path.Combine(folder, "LocalIndex.db");
        }

        public void Dispose()
        {
            // On Windows a process's current directory cannot be deleted, so the working directory
            // moves out before the recursive delete.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Polls every 200 ms for up to 30 seconds and then checks once more, so a condition that
        /// becomes true right at the deadline still passes. The callback runs many times, and some
        /// callers run a whole search inside it.
        /// </summary>
        internal static bool WaitFor(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30)) System.Threading.Thread.Sleep(200);
            return done();
        }

        private void Build()
        {
            TLSetting.SearchDir = new SearchDirManager(false);
            // The include list holds only the docs folder, paired with an empty string.
            TLSetting.SearchDir.Includes.Add(new StringPair(docs, string.Empty));
            Assert.True(TLSetting.SearchDir.Save());
            // StartBuild returns before the build finishes, so completion is read from
            // IndexData.Status by polling.
            Assert.True(TLSetting.SearchDir.StartBuild());
            Assert.True(WaitFor(() => TLSetting.SearchDir.IndexData.Status == IndexStatus.eComplete));
        }

        [Fact]
        public void KeywordSearchOnTheOwnIndex()
        {
            Build();
            // As TLLibSearch runs the own engine.
            var engine = new SearchManagerEngine();
            Assert.True(engine.Enable && engine.IsSearchable(new[] { docs }) && engine.CheckExistPropertyTables(string.Empty));
            Assert.False(engine.IsSearchable(new[] { folder }));
            // "BETA" in upper case finds a.txt, whose text has "beta" in lower case, so the
            // keyword match ignores case; b.txt does not contain it.
            Assert.True(engine.SearchFromSWAddin(new[] { docs }, "BETA", string.Empty, Const.Properties.FileName, true, 10));
            Assert.Equal(new[] { Path.Combine(docs, "a.txt") }, engine.Results);

            // With the extra true argument, the same keyword returns only b.txt, the file that
            // does not contain it.
            Assert.True(engine.SearchFromSWAddin(new[] { docs }, "beta", string.Empty, Const.Properties.FileName, true, 10, true));
            Assert.Equal(new[] { Path.Combine(docs, "b.txt") }, engine.Results);

            // A property keyword, sorted by the column.
            Assert.True(engine.CheckExistPropertyTables(Const.Properties.FileName));
            // ".TXT" matched against the FileName column finds both files. With false in place of
            // true, the results come in descending name order, b.txt before a.txt.
            Assert.True(engine.SearchFromSWAddin(new[] { docs }, ".TXT", Const.Properties.FileName, Const.Properties.FileName, false, 10));
            Assert.Equal(new[] { "b.txt", "a.txt" }, engine.Results.Select(Path.GetFileName));
        }

        [Fact]
        public void BuildCountsAndWatchLeaveOutExcludedFiles()
        {
            // The file whose name starts with "~" stays out of both counts, which remain 2 and 2
            // for a.txt and b.txt.
            File.WriteAllText(Path.Combine(docs, "~a.txt"), "beta");
            Build();
            var data = TLSetting.SearchDir.IndexData;
            Assert.True(data.Crawled);
            Assert.Equal(new[] { 2, 2 }, new[] { data.TotalCount, data.IndexedCount });

            // As the indexer watches the folders it builds.
            TLSetting.System.IndexWatchModified = true;
            // A second manager, constructed with true, loads the include list that Build saved and
            // watches those folders, using the buffer size from the settings.
            var watch = new SearchDirManager(true);
            Assert.True(watch.Load() && watch.Watch(TLSetting.System.IndexInternalBufferSize));
            // Both new files contain "beta", but only d.txt is expected to be indexed by the
            // watcher; c.tmp is not.
            File.WriteAllText(Path.Combine(docs, "c.tmp"), "beta");
            File.WriteAllText(Path.Combine(docs, "d.txt"), "beta");
            var engine = new SearchManagerEngine();
            // The search is repeated inside WaitFor until the watcher has added d.txt to the
            // index.
            Assert.True(WaitFor(() => engine.SearchFromSWAddin(new[] { docs }, "beta", string.Empty, Const.Properties.FileName, true, 10)
                && engine.Results.Contains(Path.Combine(docs, "d.txt"))));
            Assert.Equal(new[] { "a.txt", "d.txt" }, engine.Results.Select(Path.GetFileName).OrderBy(name => name));
        }

        [Fact]
        public void ScopeCheckPassesWithoutWindowsSearch()
        {
            // As the settings window saves with IndexShowExplorer: Windows Search is not here, so
            // its scopes read as empty and no folder conflicts.
            TLSetting.System.IndexShowExplorer = true;
            TLSetting.SearchDir = new SearchDirManager(false);
            TLSetting.SearchDir.Includes.Add(new StringPair(docs, string.Empty));
            // With docs as the only include, the conflict check succeeds.
            Assert.True(TLSetting.SearchDir.CheckConflict());
            Assert.Empty(new WindowsIndexData().GetLocalFolders());
        }

        [Fact]
        public void RangeAndGroupConditionsRunOnTheIndex()
        {
            Build();
            var engine = new SearchManagerEngine();
            // The size must be strictly greater than 5. a.txt at 23 bytes passes, and b.txt at
            // exactly 5 bytes does not.
            var size = new RangeCondition(true, Const.Properties.Size, "5", PropertyItemFormat.eNumValue, SearchFilter.eSFilter_Greater);
            var group = new GroupCondition(Const.Properties.FileName, PropertyItemFormat.eText);
            Assert.True(engine.CheckExistPropertyTables(new[] { group }, new SearchCondition[] { size }));
            Assert.True(engine.GroupBy(new[] { group }, new SearchCondition[] { size }, new[] { new SearchDirectory(docs, true) }));
            Assert.Equal(new[] { "a.txt" }, engine.Results);

            // Both files were written during the test, so a date-modified of today or later
            // matches both.
            var today = new RangeCondition(true, Const.Properties.DateModified, DateTime.Today.ToString("yyyy/MM/dd"), PropertyItemFormat.eCalender, SearchFilter.eSFilter_GreaterEqual);
            Assert.True(engine.GroupBy(new[] { group }, new SearchCondition[] { today }, new[] { new SearchDirectory(docs, true) }));
            Assert.Equal(new[] { "a.txt", "b.txt" }, engine.Results.OrderBy(name => name));

            // A file removed from the index is no longer found.
            TLSetting.SearchDir.SearchManagerIndex.Delete(Path.Combine(docs, "a.txt"));
            // After a.txt is deleted from the index, nothing is left for the size condition,
            // because b.txt never matched it.
            Assert.True(engine.GroupBy(new[] { group }, new SearchCondition[] { size }, new[] { new SearchDirectory(docs, true) }));
            Assert.Empty(engine.Results);
        }

        [Fact]
        public void WindowsSearchRangeWritesNumbersWithAPoint()
        {
            // Registering the property as VT_R8 in the static type table makes the range treat its
            // value as a double.
            SystemProperty.TypeProperties["System.Photo.FNumber"] = VarEnum.VT_R8;
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as the decimal separator, so "2,8" is read as 2.8 and
            // the query is expected to write it with a point. The finally block puts the thread's
            // culture back for later tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var range = new RangeCondition(true, "System.Photo.FNumber", "2,8", PropertyItemFormat.eNumValue, SearchFilter.eSFilter_GreaterEqual);
                Assert.Equal("System.Photo.FNumber>=2.8", range.GetWindowsSearchQuery(false));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void EnumValuesReadFromPropVariants()
        {
            // Range and value entries of an enumerated property: a double, a negative integer and
            // a plain wide string.
            var r8 = new PropVariant { valueType = (ushort)VarEnum.VT_R8, valueData = new IntPtr(BitConverter.DoubleToInt64Bits(2.5)) };
            // For VT_R8 the value is the raw double bits held in valueData itself, not memory that
            // valueData points to.
            Assert.Equal(2.5, SystemProperty.ValueItemFromPropVariant(r8, VarEnum.VT_R8));
            var i4 = new PropVariant { valueType = (ushort)VarEnum.VT_I4, valueData = new IntPtr(0xFFFFFFFFL) };
            // Only the low four bytes are read as a signed 32-bit integer, so 0xFFFFFFFF becomes
            // -1.
            Assert.Equal(-1, SystemProperty.ValueItemFromPropVariant(i4, VarEnum.VT_I4));
            // For VT_LPWSTR, valueData points to a UTF-16 string in COM task memory, which the
            // finally block frees after the read.
            IntPtr text = Marshal.StringToCoTaskMemUni("高");
            try
            {
                var str = new PropVariant { valueType = (ushort)VarEnum.VT_LPWSTR, valueData = text };
                Assert.Equal("高", SystemProperty.ValueItemFromPropVariant(str, VarEnum.VT_LPWSTR));
            }
            finally
            {
                Marshal.FreeCoTaskMem(text);
            }
        }

        [Fact]
        public void IndexerServesItsStateOverIpc()
        {
            // The settings and index folders that the indexer loads.
            Assert.True(PathIO.SaveXmlFile(Const.SystemSetting, typeof(SystemSettingData), TLSetting.System, out string message), message);
            TLSetting.SearchDir = new SearchDirManager(false);
            TLSetting.SearchDir.Includes.Add(new StringPair(docs, string.Empty));
            Assert.True(TLSetting.SearchDir.Save());
            // TLIndexer.exe is expected beside the assembly that holds Utility. It runs with the
            // start-search command text and uses the temporary folder as its working folder, so it
            // finds the settings and include list saved above.
            var info = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(Utility).Assembly.Location), "TLIndexer.exe"), IndexerCommand.eStartSearch.Text())
            {
                UseShellExecute = false,
                WorkingDirectory = folder,
            };
            using (var indexer = Process.Start(info))
            {
                try
                {
                    var app = new AppCtrl(TLIndexData.Server);
                    var data = (TLIndexData)app.RegisterChannel(typeof(TLIndexData));
                    // The proxy answers once the indexer has opened its channel.
                    Assert.True(WaitFor(() =>
                    {
                        // Until the indexer has opened its channel, a call on the proxy throws
                        // RemotingException, which counts as not ready yet.
                        try { return data.Status == IndexStatus.eComplete; }
                        catch (System.Runtime.Remoting.RemotingException) { return false; }
                    }));
                    app.UnregisterChannel();
                    var engine = new SearchManagerEngine();
                    // The search runs in the test process against the database the indexer built,
                    // since both use the IndexDatabasePath from Configure.
                    Assert.True(engine.SearchFromSWAddin(new[] { docs }, "gamma", string.Empty, string.Empty, true, 10));
                    Assert.Equal(new[] { Path.Combine(docs, "b.txt") }, engine.Results);
                }
                finally
                {
                    // Kill in finally stops the indexer even when an assertion above fails,
                    // because the test never asks it to stop.
                    indexer.Kill();
                }
            }
        }

        [Fact]
        public void ChangesAreKeptAndComparedInTheHistory()
        {
            TLSetting.System.HistoryEnable = true;
            TLSetting.System.HistoryBackupPath = Path.Combine(folder, "backup");
            TLSetting.System.HistoryTimeSpan = 0;
            TLSetting.System.HistoryWaitTime = 0;
            TLSetting.System.HistoryMaxCount = 100;
            // Like the search watcher, this manager is constructed with true, saves and loads its
            // include list, then watches the docs folder.
            var history = new HistoryDirManager(true);
            history.Includes.Add(new StringPair(docs, string.Empty));
            Assert.True(history.Save() && history.Load());
            Assert.True(history.Watch(TLSetting.System.IndexInternalBufferSize));

            string path = Path.Combine(docs, "c.txt");
            var manager = new HistoryManager(typeof(HistoryDB));
            foreach (var text in new[] { "one\ntwo\n", "one\nTWO\n", "one\nthree\n" })
            {
                // The number of revisions before the write, or 0 when Load fails, as it does for a
                // file with no history yet. The wait then needs the last revision's Number to
                // exceed it and that revision's backup file to exist.
                int count = manager.Load(path) ? manager.Items.Count : 0;
                File.WriteAllText(path, text);
                Assert.True(WaitFor(() => manager.Load(path) && manager.Items.Last().Number > count && File.Exists(manager.LastRevision.BackupPath)));
            }
            // A change may raise more than one event; the revisions of the last two contents.
            System.Threading.Thread.Sleep(1000);
            Assert.True(manager.Load(path));
            Assert.Equal("one\nthree\n", File.ReadAllText(manager.LastRevision.BackupPath));
            // The earlier revision is found by its backed-up content rather than its position,
            // because extra events can add revisions.
            var before = manager.Items.Last(rev => File.Exists(rev.BackupPath) && File.ReadAllText(rev.BackupPath) == "one\nTWO\n");
            // The folder's history (HistoryDirectoryWindow) reads the files under the folder.
            using (var db = new HistoryDB())
            {
                // Column 1 of each master row is the path. Only c.txt has history under docs,
                // since a.txt and b.txt were never changed, and the backup folder has none of its
                // own.
                Assert.Equal(new[] { path }, db.GetMasters(docs).Select(row => (string)row[1]));
                Assert.Empty(db.GetMasters(Path.Combine(folder, "backup")));
            }

            var compare = new CompareManager(before, manager.LastRevision);
            // No stored result exists yet for this pair, so LoadDB returns false and Analyze
            // computes the diff.
            Assert.False(compare.LoadDB(typeof(HistoryDB)));
            Assert.True(compare.Analyze());
            // The old text is rebuilt from the equal and deleted pieces, the new text from the
            // equal and added pieces.
            Assert.Equal("one\nTWO\n", string.Concat(compare.Texts.Where(diff => diff.Status != DiffStatus.eAdd).Select(diff => diff.Text)));
            Assert.Equal("one\nthree\n", string.Concat(compare.Texts.Where(diff => diff.Status != DiffStatus.eDelete).Select(diff => diff.Text)));
            // A fresh manager is expected to load a stored result exactly when EqualID shows that
            // before is the last revision's recorded Before.
            Assert.Equal(before.EqualID(manager.LastRevision.Before), new CompareManager(before, manager.LastRevision).LoadDB(typeof(HistoryDB)));
        }
    }
}
