using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Interface;
using ObmeLix.Setting;
using ObmeLix.UI.Move;
using Microsoft.VisualBasic;
using TLServerLib;
using TLSWSearchLib;
using Xunit;
using MutexDB = ObmeLix.Core.Database.Mutex;
using TreeFolder = ObmeLix.Core.Manager.DirectoryInfo;

namespace ObmeLix.Tests
{
    /// <summary>
    /// The file-management jobs on a SQLite database and real folders, from where the command
    /// windows hand over to MutexManager.
    /// </summary>
    public partial class MutexTests : IClassFixture<FtpServer>, IDisposable
    {
        private const string Unlock = "unlock";
        private readonly FtpServer ftp;
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obmelix-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string server, local, backup, database;
        private readonly MutexManager manager = new MutexManager(null);

        public MutexTests(FtpServer ftp)
        {
            this.ftp = ftp;
            Environment.CurrentDirectory = folder;
            server = Directory.CreateDirectory(Path.Combine(folder, "share")).FullName;
            local = Directory.CreateDirectory(Path.Combine(folder, "work")).FullName;
            backup = Directory.CreateDirectory(Path.Combine(folder, "backup")).FullName;
            database = Path.Combine(folder, "mutex.db");
            TLSetting.System.MutexEnable = true;
            TLSetting.System.MutexDBType = DatabaseType.eSQLite;
            TLSetting.System.MutexDataSource = database;
            TLSetting.System.MutexCheckinReadonly = false;
            // As AddMutexDBWindow does on 追加.
            using (var db = new MutexDB(DatabaseType.eSQLite, database, string.Empty, false, string.Empty, string.Empty))
            {
                Assert.True(db.CreateTable());
            }
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(folder, true);
        }

        /// <summary> As AddMutexFolderWindow registers a root. </summary>
        private MutexRoot AddRoot(string share, string ftppath, string backuppath, string user, string password)
        {
            byte[] hash = Utility.CreateSHA256Hash(Unlock);
            var root = new MutexRoot(new object[] { 0, "Design", share, ftppath, backuppath, user,
                password == null ? null : Utility.EncryptString(password, hash), local, "comment", hash });
            Assert.True(root.CheckConflictPath(true));
            Assert.True(root.CheckConflictPath(false));
            Assert.True(root.Save());
            Assert.True(MutexDirManager.Load());
            return MutexDirManager.Roots.Single();
        }

        private MutexItem[] Item(string name)
        {
            return new[] { new MutexItem(Path.Combine(server, name)) };
        }

        private static string Read(string path)
        {
            return File.ReadAllText(path);
        }

        [Fact]
        public void CreateTableMakesTheSchemaOnce()
        {
            var tables = new List<string>();
            using (var connection = new SQLiteConnection("Data Source=" + database))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read()) tables.Add(reader.GetString(0));
                }
            }
            foreach (var table in new[] { "MASTER", "REVISION", "BRANCHREV", "RESTOREREV", "MANAGEMENT", "FILETEXT", "FILECOMPARE", "FILEEXCLUDE", "SETTING", "REFERREV", "LINKEDFILE" })
            {
                Assert.Contains(table, tables);
            }
            using (var db = new MutexDB())
            {
                Assert.True(db.CreateTable());
            }
        }

        [Fact]
        public void RootIsSavedReloadedAndMapsPaths()
        {
            var root = AddRoot(server, ftp.Root, ftp.Root + "/backup", "anonymous", "secret");
            Assert.Equal("Design", root.Name);
            Assert.Equal("secret", root.Password);
            Assert.True(root.IsAuthenticatePassword(Unlock));
            Assert.False(root.IsAuthenticatePassword("wrong"));

            var item = new MutexItem(Path.Combine(local, "sub", "a.txt"), false);
            Assert.Equal(Path.Combine(server, "sub", "a.txt"), item.ServerPath);
            Assert.Equal(ftp.Root + "/sub/a.txt", item.FTPPath);
            Assert.Equal(item.ServerPath, new MutexItem(item.FTPPath, false).ServerPath);
            Assert.True(item.IsUsedFTP);
            Assert.Equal(string.Empty, new MutexItem(Path.Combine(folder, "other.txt")).ServerPath);

            // A second root inside the first one's folders conflicts.
            var inner = new MutexRoot(new object[] { 0, "Inner", Path.Combine(server, "sub"), string.Empty, backup, string.Empty, null, Path.Combine(folder, "w2"), string.Empty, null });
            Assert.False(inner.CheckConflictPath(true));
        }

        [Fact]
        public void FailedSaveReportsTheDatabaseError()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            Error.Init();
            var again = new MutexRoot(new object[] { 0, "Again", server, string.Empty, backup, string.Empty, null, Path.Combine(folder, "w2"), string.Empty, null });
            Assert.False(again.Save());
            Assert.Contains("UNIQUE", Error.GetMessageText());
        }

        [Fact]
        public void CheckoutCheckinDownloadCancelDeleteRestore()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            File.WriteAllText(Path.Combine(server, "a.txt"), "v1");
            var items = Item("a.txt");
            string work = items[0].LocalPath;

            Assert.True(manager.Checkout(items, null));
            Assert.Equal("v1", Read(work));
            Assert.True(items[0].IsCheckoutMySelf);
            Assert.Equal(OverlayType.eSelfCheckout, items[0].GetOverlayType());

            File.WriteAllText(work, "v2");
            // Checking out again keeps the user's edit.
            Assert.True(manager.Checkout(items, null));
            Assert.Equal("v2", Read(work));
            Assert.True(manager.Checkin(items, "edit", null));
            Assert.Equal("v2", Read(items[0].ServerPath));
            Assert.False(items[0].IsCheckout(null));
            var history = new HistoryManager(typeof(MutexDB));
            Assert.True(history.Load(items[0].ServerPath));
            Assert.Equal(2, history.Items.Count);
            Assert.Equal("edit", history.LastRevision.Comment);
            Assert.Equal("v1", Read(history.Items[0].BackupPath));
            Assert.StartsWith(backup, history.Items[0].BackupPath);

            File.Delete(work);
            Assert.True(manager.Download(items, null));
            Assert.Equal("v2", Read(work));

            Assert.True(manager.Checkout(items, null));
            File.WriteAllText(work, "v3");
            Assert.True(manager.CancelCheckout(items, false, null));
            Assert.Equal("v2", Read(work));
            Assert.False(items[0].IsCheckout(null));

            Assert.True(manager.Delete(items, "gone", null));
            Assert.False(File.Exists(items[0].ServerPath));
            var recycle = new MutexRecycle(MutexDirManager.Roots[0]).GetFiles();
            Assert.Equal(items[0].ServerPath, recycle.Single().ServerPath);
            Assert.True(manager.Restore(recycle, "back", null));
            Assert.Equal("v2", Read(items[0].ServerPath));
            Assert.Empty(new MutexRecycle(MutexDirManager.Roots[0]).GetFiles());
            Assert.Contains(work, manager.ProcessFiles);

            Assert.True(manager.Delete(items, "again", null));
            Assert.True(manager.Erasure(new MutexRecycle(MutexDirManager.Roots[0]).GetFiles(), null));
            Assert.Empty(new MutexRecycle(MutexDirManager.Roots[0]).GetFiles());
            Assert.Empty(Directory.GetFiles(backup, "*", SearchOption.AllDirectories));
            Assert.False(HistoryManager.ExistMaster(typeof(MutexDB), items[0].ServerPath));
        }

        [Fact]
        public void CommandsRefuseOtherUsersCheckoutAndReadonly()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            File.WriteAllText(Path.Combine(server, "b.txt"), "v1");
            var items = Item("b.txt");
            using (var db = new MutexDB())
            {
                Assert.True(db.SetMasterStatus(db.AddMaster(items[0].ServerPath), MutexStatus.eCheckout, "someone"));
            }
            items = Item("b.txt");
            Assert.False(manager.Checkout(items, null));
            File.WriteAllText(items[0].LocalPath, "mine");
            Assert.False(manager.Checkin(items, "x", null));
            Assert.Equal("v1", Read(items[0].ServerPath));
            Assert.Equal(OverlayType.eOtherCheckout, items[0].GetOverlayType());
            Assert.False(manager.CancelCheckout(items, false, null));
            Assert.True(manager.CancelCheckout(items, true, null));
            // A forced cancel leaves this user's work file alone.
            Assert.Equal("mine", Read(items[0].LocalPath));

            Assert.True(manager.Readonly(items, true, null));
            Assert.True(Item("b.txt")[0].IsReadonly());
            Assert.False(manager.Checkout(Item("b.txt"), null));
            Assert.True(manager.Readonly(items, false, null));
            Assert.True(manager.Checkout(Item("b.txt"), null));
        }

        [Fact]
        public void NewFileIsAddedAndCheckinReadonlySetsTheShareFile()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            TLSetting.System.MutexCheckinReadonly = true;
            Directory.CreateDirectory(Path.Combine(local, "sub"));
            File.WriteAllText(Path.Combine(local, "sub", "new.txt"), "n1");
            var folderitem = new MutexItem(Path.Combine(local, "sub"));
            Assert.Equal(OverlayType.ePlus, folderitem.GetFiles().Single().GetOverlayType());
            Assert.True(manager.Checkin(new[] { folderitem }, "add", null));
            var share = Path.Combine(server, "sub", "new.txt");
            Assert.Equal("n1", Read(share));
            Assert.True(new FileInfo(share).IsReadOnly);
            var history = new HistoryManager(typeof(MutexDB));
            Assert.True(history.Load(share));
            Assert.Equal(WatcherChangeTypes.Created, history.LastRevision.Type);
        }

        [Fact]
        public void FolderCheckinAndDeletePassOverFilesTheyMayNotTake()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            Directory.CreateDirectory(Path.Combine(server, "sub"));
            File.WriteAllText(Path.Combine(server, "sub", "mine.txt"), "m1");
            File.WriteAllText(Path.Combine(server, "sub", "other.txt"), "o1");
            Assert.True(manager.Checkout(Item(Path.Combine("sub", "mine.txt")), null));
            File.WriteAllText(Path.Combine(local, "sub", "mine.txt"), "m2");
            Assert.True(manager.Checkin(Item("sub"), "folder", null));
            Assert.Equal("m2", Read(Path.Combine(server, "sub", "mine.txt")));
            Assert.False(HistoryManager.ExistMaster(typeof(MutexDB), Path.Combine(server, "sub", "other.txt")));

            // Another user's check-out keeps that file, and so its folder, on the share.
            using (var db = new MutexDB())
            {
                Assert.True(db.SetMasterStatus(db.AddMaster(Path.Combine(server, "sub", "other.txt")), MutexStatus.eCheckout, "someone"));
            }
            Assert.False(manager.Delete(Item("sub"), "gone", null));
            Assert.False(File.Exists(Path.Combine(server, "sub", "mine.txt")));
            Assert.Equal("o1", Read(Path.Combine(server, "sub", "other.txt")));
        }

        [Fact]
        public void FtpRootChecksInOverFtp()
        {
            var design = FTPIO.CombinePath(ftp.Root, "design");
            Assert.True(FTPIO.CreateDirectory(design, "anonymous", "test@localhost"));
            var source = Path.Combine(folder, "upload.txt");
            File.WriteAllText(source, "f1");
            Assert.True(FTPIO.UploadFile(source, FTPIO.CombinePath(design, "f.txt"), "anonymous", "test@localhost", null));
            FTPIO.Initialize(true, true);
            AddRoot(Path.Combine(ftp.Folder, "design"), design, FTPIO.CombinePath(ftp.Root, "backup"), "anonymous", "test@localhost");

            var items = new[] { new MutexItem(Path.Combine(ftp.Folder, "design", "f.txt")) };
            Assert.True(manager.Checkout(items, null));
            Assert.Equal("f1", Read(items[0].LocalPath));
            File.WriteAllText(items[0].LocalPath, "f2");
            Assert.True(manager.Checkin(items, "ftp", null));
            Assert.Equal("f2", Read(items[0].ServerPath));
            Assert.Equal("f1", Read(Path.Combine(ftp.Folder, "backup", "f.txt", "1.txt")));
        }

        [Fact]
        public void RevisionIsRestoredThroughHistoryManager()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            File.WriteAllText(Path.Combine(server, "c.txt"), "v1");
            var items = Item("c.txt");
            Assert.True(manager.Checkout(items, null));
            File.WriteAllText(items[0].LocalPath, "v2");
            Assert.True(manager.Checkin(items, "edit", null));

            var history = new HistoryManager(typeof(MutexDB));
            Assert.True(history.Load(items[0].ServerPath));
            var first = history.Items[0];
            Assert.False(manager.Delete(new[] { history.LastRevision }, null));

            var restored = first.Restore();
            Assert.NotNull(restored);
            Assert.Equal("v1", Read(items[0].ServerPath));
            Assert.Equal(first.ID, restored.Source.ID);
            Assert.Equal(3, restored.Owner.Items.Count);
            // The history chart finds the revisions it shows among the owner's.
            Assert.Same(first, restored.Owner.Items[0]);
            Assert.Equal("v2", Read(restored.Owner.Items[1].BackupPath));

            var download = Path.Combine(folder, "save");
            Assert.True(manager.Download(new[] { restored.Owner.Items[1] }, download, null));
            Assert.Equal("v2", Read(Path.Combine(download, "c.txt")));
            Assert.True(manager.Delete(new[] { restored.Owner.Items[1] }, null));
            Assert.True(history.Load(items[0].ServerPath));
            Assert.Equal(2, history.Items.Count);

            var last = new List<Revision>();
            using (var db = new MutexDB())
            {
                Assert.True(db.GetLastRevisions(ref last));
            }
            Assert.Equal(history.LastRevision.ID, last.Single().ID);
        }

        [Fact]
        public void ReferencesComeThroughThePlugins()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            // A stand-in SOLIDWORKS assembly and a CADSUPER drawing, each referencing a part.
            string part = Path.Combine(server, "bracket.SLDPRT"), drawing = Path.Combine(server, "frame.CSD");
            File.WriteAllText(part, "<document />");
            File.WriteAllText(Path.Combine(server, "frame.SLDASM"), "<document><reference path=\"" + part + "\" /></document>");
            File.WriteAllText(drawing, part);

            Assert.Equal(new[] { part }, Item("frame.SLDASM")[0].GetReferenceItems(true).Select(item => item.ServerPath));
            Assert.Equal(new[] { part }, Item("frame.CSD")[0].GetAllReferenceItems(true).Select(item => item.ServerPath));
            Assert.Empty(Item("bracket.SLDPRT")[0].GetReferenceItems(true));
        }

        [Fact]
        public void QueryApiAnswersThroughTheServerTheAddinCreates()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            Directory.CreateDirectory(Path.Combine(server, "sub"));
            File.WriteAllText(Path.Combine(server, "a.txt"), "v1");
            var items = Item("a.txt");
            Assert.True(manager.Checkout(items, null));
            string share = items[0].ServerPath, work = items[0].LocalPath;
            // Each call loads the settings file first.
            Assert.True(PathIO.SaveXmlFile(Const.SystemSetting, typeof(SystemSettingData), TLSetting.System, out string message), message);

            // As the add-in gets it, by ProgId (the class is loaded with its assembly).
            Assert.NotNull(typeof(TLServer));
            var tlserver = (ITLServer)Interaction.CreateObject("ZallevelObmeLix.TLServer");
            tlserver.GetRootFolders(out object names, out object servers, out object locals, out bool ok);
            Assert.True(ok);
            Assert.Equal(new[] { "Design" }, names);
            Assert.Equal(new[] { server }, servers);
            Assert.Equal(new[] { local }, locals);
            tlserver.GetSubFolders(local, out object folders);
            Assert.Equal(new[] { Path.Combine(server, "sub") }, folders);
            tlserver.GetSubFoldersEx(server, out folders, out object types);
            Assert.Equal(new[] { (int)OverlayType.eNone }, types);
            tlserver.GetSubFiles(server + "\\ ", out object files);
            Assert.Equal(new[] { share }, files);

            tlserver.IsCheckout(work, true, out bool checkout);
            Assert.True(checkout);
            tlserver.IsCheckout(share, false, out checkout);
            Assert.False(checkout);
            tlserver.GetStatusType(work, out long type, out ok);
            Assert.True(ok);
            Assert.Equal((long)OverlayType.eSelfCheckout, type);
            tlserver.ServerToLocal(share, out string path);
            Assert.Equal(work, path);
            tlserver.LocalToServer(work, out path);
            Assert.Equal(share, path);
            tlserver.GetKeyDates(new[] { work }, out object keys, out object works, out object modified, out object sizes, out object users);
            Assert.Equal(new[] { share }, keys);
            Assert.Equal(new[] { work }, works);
            Assert.Equal(new[] { 2L }, sizes);
            Assert.Equal(new[] { Environment.UserName }, users);
            tlserver.IsUsedFTP(share, out bool usedftp);
            Assert.False(usedftp);
            tlserver.ExistIndex(work, out bool indexed);
            Assert.False(indexed);
        }

        /// <summary> A root whose share holds a.txt ("alpha beta") and b.txt, indexed in the given folders. </summary>
        private void IndexRoot(params string[] includes)
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            File.WriteAllText(Path.Combine(server, "a.txt"), "alpha beta");
            File.WriteAllText(Path.Combine(server, "b.txt"), "gamma");
            TLSetting.System.SearchEnable = true;
            TLSetting.System.OwnSearchEnable = true;
            TLSetting.System.IndexRoutineBuild = false;
            TLSetting.System.IndexDatabasePath = Path.Combine(folder, "LocalIndex.db");
            Assert.True(PathIO.SaveXmlFile(Const.SystemSetting, typeof(SystemSettingData), TLSetting.System, out string message), message);
            TLSetting.SearchDir = new SearchDirManager(false);
            TLSetting.SearchDir.Includes.AddRange(includes.Select(include => new StringPair(include, string.Empty)));
            Assert.True(TLSetting.SearchDir.Save() && TLSetting.SearchDir.StartBuild());
            Assert.True(SearchIndexTests.WaitFor(() => TLSetting.SearchDir.IndexData.Status == IndexStatus.eComplete));
        }

        [Fact]
        public void KeywordSearchAnswersThroughTheServerTheAddinCreates()
        {
            IndexRoot(server);

            Assert.NotNull(typeof(TLSWSearch));
            var search = (ITLSWSearch)Interaction.CreateObject("ZallevelObmeLix.TLSWSearch");
            search.Search(new[] { server }, "beta", string.Empty, Const.Properties.FileName, true, out object files, out bool ok);
            Assert.True(ok);
            Assert.Equal(new[] { Path.Combine(server, "a.txt") }, files);
        }

        [Fact]
        public void SettingsLoadAndSaveTheDatabaseValues()
        {
            var system = TLSetting.System;
            system.OwnSearchEnable = true;
            Assert.True(PathIO.SaveXmlFile(Const.SystemSetting, typeof(SystemSettingData), system, out string message), message);
            Assert.True(PathIO.SaveXmlFile(Const.UserSetting, typeof(UserSettingData), TLSetting.User, out message), message);
            using (var db = new MutexDB())
            {
                Assert.True(db.SetSettingValue(DatabaseSetting.eHistoryMaxCount, "7"));
                Assert.True(db.SetSettingValue(DatabaseSetting.eCheckinReadonly, "True"));
            }
            // Nothing in the suite edits the linked extensions; a row as the database holds it.
            using (var connection = new SQLiteConnection("Data Source=" + database))
            using (var command = new SQLiteCommand("INSERT INTO LINKEDFILE(EXT1, EXT2) VALUES('.sldprt', '.slddrw')", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
            Assert.True(TLSetting.Load());
            Assert.Equal(7, TLSetting.System.MutexHistoryMaxCount);
            Assert.True(TLSetting.System.MutexCheckinReadonly);
            Assert.Equal(".slddrw", TLSetting.System.MutexExtensionLinkList.Single(pair => pair.Key == ".sldprt").Value);

            // As the file-management settings page saves its exclude patterns.
            TLSetting.System.MutexHistoryMaxCount = 9;
            TLSetting.System.MutexExcludeList = new List<string> { "*.bak" };
            Assert.True(TLSetting.Save(false, false));
            using (var db = new MutexDB())
            {
                Assert.True(db.GetSettingValue(DatabaseSetting.eHistoryMaxCount, out string value));
                Assert.Equal("9", value);
            }
            TLSetting.System.MutexExcludeList.Clear();
            Assert.True(TLSetting.Load());
            Assert.Equal(new[] { "*.bak" }, TLSetting.System.MutexExcludeList);
            Assert.True(TLSetting.IsExcludeForMutex(Path.Combine(server, "a.bak")));
            Assert.False(TLSetting.IsExcludeForMutex(Path.Combine(server, "a.txt")));
        }

        [Fact]
        public void HistoryFoldersAreKeptInTheHistoryDatabase()
        {
            TLSetting.HistoryDir.Includes.Add(new StringPair(local, string.Empty));
            TLSetting.HistoryDir.Excludes.Add(new StringPair(Path.Combine(local, "temp"), string.Empty));
            Assert.True(TLSetting.HistoryDir.Save());
            TLSetting.HistoryDir.Includes.Clear();
            TLSetting.HistoryDir.Excludes.Clear();
            // TLHistory /file asks the library, which loads the settings and the history folders.
            TLSetting.System.OwnSearchEnable = false;
            Assert.True(PathIO.SaveXmlFile(Const.SystemSetting, typeof(SystemSettingData), TLSetting.System, out string message), message);
            var library = new TLLibHistory();
            Assert.True(library.ExistIndex(Path.Combine(local, "a.txt")));
            Assert.False(library.ExistIndex(Path.Combine(local, "temp", "a.txt")));
            Assert.False(library.ExistIndex(Path.Combine(server, "a.txt")));
        }

        [Fact]
        public void FolderChecksOfTheSelectionTreeChangeTheFolderLists()
        {
            Directory.CreateDirectory(Path.Combine(local, "temp"));
            var dirs = new HistoryDirManager();
            var work = new TreeFolder(local, dirs);
            var temp = work.Items.Single();
            work.Enable = true;
            Assert.True(temp.Enable);
            temp.Enable = false;
            Assert.Equal(new[] { local }, dirs.Includes.Select(item => item.Key));
            Assert.Equal(new[] { temp.Path }, dirs.Excludes.Select(item => item.Key));
            temp.Enable = true;
            Assert.Empty(dirs.Excludes);
            work.Enable = false;
            Assert.Empty(dirs.Includes);
            Assert.False(temp.Enable);
        }

        [Fact]
        public void MoveWizardMovesAFileAndRewritesTheReferencesToIt()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            // A CADSUPER part and a drawing that references the part's work copy, both added.
            string part = Path.Combine(local, "bracket.CSP"), drawing = Path.Combine(local, "frame.CSD");
            File.WriteAllText(part, "part");
            File.WriteAllText(drawing, part);
            Assert.True(manager.Checkin(new[] { new MutexItem(part), new MutexItem(drawing) }, "first", null));

            // As WizardWindow gathers the items and the pages run them.
            var source = new MutexDetailListItem(new MutexItem(part));
            var used = source.Item.UsedItems.ToArray();
            Assert.Equal(new[] { Path.Combine(server, "frame.CSD") }, used.Select(item => item.ServerPath));
            string message;
            Assert.True(source.SetDest(Path.Combine(local, "parts"), out message));
            var moves = new Dictionary<MutexItem, MutexItem> { { source.Item, source.DestItem } };
            Assert.True(manager.Checkout(used, null));
            Assert.True(manager.Move(moves, "移動", null, 0, 50));
            Assert.True(manager.ReplaceReferences(used, moves, null, 50, 100));
            Assert.True(manager.Checkin(used, "参照", null));

            Assert.False(File.Exists(source.Item.ServerPath) || File.Exists(part));
            Assert.Equal("part", Read(source.DestItem.ServerPath));
            Assert.Equal("part", Read(source.DestItem.LocalPath));
            Assert.Equal(new[] { source.DestItem.LocalPath }, File.ReadAllLines(used[0].ServerPath));
            // The old path's history ends with the rename, which branches to the new path.
            var history = new HistoryManager(typeof(MutexDB));
            Assert.True(history.Load(source.Item.ServerPath));
            Assert.Equal(WatcherChangeTypes.Renamed, history.LastRevision.Type);
            Assert.Equal(source.DestItem.ServerPath, history.LastRevision.Branches.Single().Path);
            Assert.Equal(used[0].ServerPath, source.DestItem.UsedItems.Single().ServerPath);
        }

        [Fact]
        public void MoveDestinationIsRefusedWhenItCannotTakeTheFile()
        {
            AddRoot(server, string.Empty, backup, string.Empty, null);
            File.WriteAllText(Path.Combine(server, "a.txt"), "a");
            File.WriteAllText(Path.Combine(server, "b.txt"), "b");
            var row = new MutexDetailListItem(Item("a.txt")[0]);
            string message;

            foreach (var name in new[] { "", "x/y.txt", "a.txt", "b.txt" })
            {
                row.NewName = name;
                Assert.False(row.SetDest(local, out message));
                Assert.Null(row.DestItem);
            }
            row.NewName = "c.txt";
            Assert.False(row.SetDest(folder, out message));
            Assert.Equal(string.Format("{0} は管理フォルダーではありません。", folder), message);
            Assert.True(row.SetDest(local, out message));
            Assert.Equal(Path.Combine(server, "c.txt"), row.DestItem.ServerPath);
        }
    }
}
