/*
 * Tests setting persistence: XML round trips of the system and user setting data through PathIO,
 * and a first run through the static TLSetting. The first-run test points XDG_DATA_HOME at the
 * temporary folder and resets it afterwards. Other tests check the static StandaloneResult and
 * that an encrypted database password reads back only with the same catalog. Every test works in
 * its own temporary folder, which is also the working folder.
 */
using System;
using System.IO;
using System.Text;
using ObmeLix.Common;
using ObmeLix.Setting;
using Xunit;

namespace ObmeLix.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obmelix-" + Guid.NewGuid().ToString("N"))).FullName;

        public SettingsTests()
        {
            // Const builds its default paths from the working folder when the common documents
            // folder is unknown, as under Mono.
            Environment.CurrentDirectory = folder;
        }

        public void Dispose()
        {
            // The working folder moves out first, because Windows cannot delete a process's
            // current directory.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Saves the data to the named file and loads it into a new object that starts as
        /// default(T), then returns the loaded copy. Each call's message is passed to the
        /// assertion, so a failure shows why.
        /// </summary>
        private T RoundTrip<T>(T data, string name)
        {
            string path = Path.Combine(folder, name);
            Assert.True(PathIO.SaveXmlFile(path, typeof(T), data, out string message), message);
            object obj = default(T);
            Assert.True(PathIO.LoadXmlFile(path, typeof(T), ref obj, out message), message);
            return (T)obj;
        }

        [Fact]
        public void SystemSettingRoundTrip()
        {
            var data = new SystemSettingData();
            SystemSettingData.Initialize(ref data);
            data.MutexDBType = DatabaseType.eSQLite;
            // Dictionary entries and list items are checked below to survive the XML round trip.
            data.MutexDirList["C:\\Share\\Design"] = "D:\\Work\\Design";
            data.IndexExcludeList.Add("*.bak");
            var loaded = RoundTrip(data, "SytemSetting.config");
            Assert.Equal(DatabaseType.eSQLite, loaded.MutexDBType);
            Assert.Equal("D:\\Work\\Design", loaded.MutexDirList["C:\\Share\\Design"]);
            Assert.Equal(data.IndexExcludeList, loaded.IndexExcludeList);
            Assert.Equal(data.MutexHideCompareFilePatterns, loaded.MutexHideCompareFilePatterns);
            Assert.Equal(data.Version, loaded.Version);
            // The default index database lies in the shared settings folder, which Const creates.
            Assert.True(Directory.Exists(Path.Combine(folder, "ZALLEVEL", "SearchManager2")));
            // The default path is relative, so it resolves against the working folder.
            Assert.Equal(Path.Combine("ZALLEVEL", "SearchManager2", "LocalIndex.db"), loaded.IndexDatabasePath);
        }

        [Fact]
        public void UserSettingRoundTrip()
        {
            var data = new UserSettingData();
            UserSettingData.Initialize(ref data);
            data.DoubleClick_Action = DoubleClickAction.eCheckout;
            data.CanonicalPropertyNameList = new[] { "System.FileName", "System.Size" };
            data.HistoryTotalCompareCount = 40;
            var loaded = RoundTrip(data, "UserSetting.config");
            Assert.Equal(DoubleClickAction.eCheckout, loaded.DoubleClick_Action);
            Assert.Equal(data.CanonicalPropertyNameList, loaded.CanonicalPropertyNameList);
            Assert.Equal(40, loaded.HistoryTotalCompareCount);
        }

        [Fact]
        public void FirstRunSavesBothSettingFilesAndKeepsAnUnreadableOne()
        {
            // A new install: no setting files, and the defaults of a new process.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            SystemSettingData.Initialize(ref TLSetting.System);
            UserSettingData.Initialize(ref TLSetting.User);
            Assert.StartsWith(folder, Const.UserSetting);
            try
            {
                // With no setting files present, Load still returns true.
                Assert.True(TLSetting.Load());
                TLSetting.System.SearchHistoryCount = 7;
                TLSetting.User.HistoryTotalCompareCount = 40;
                // Saving writes both files, which the next assertion checks.
                Assert.True(TLSetting.Save(false, false));
                Assert.True(File.Exists(Const.SystemSetting) && File.Exists(Const.UserSetting));

                // The values are zeroed in memory, so reading 7 and 40 after Load proves they came
                // from the files.
                TLSetting.System.SearchHistoryCount = 0;
                TLSetting.User.HistoryTotalCompareCount = 0;
                Assert.True(TLSetting.Load());
                Assert.Equal(7, TLSetting.System.SearchHistoryCount);
                Assert.Equal(40, TLSetting.User.HistoryTotalCompareCount);

                // A file that is there and cannot be read is not overwritten by the defaults.
                File.WriteAllText(Const.SystemSetting, "broken");
                // Load fails on the broken content, Save then refuses to write, and the file keeps
                // its text.
                Assert.False(TLSetting.Load());
                Assert.False(TLSetting.Save(false, false));
                Assert.Equal("broken", File.ReadAllText(Const.SystemSetting));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            }
        }

        [Fact]
        public void StandaloneResultIsClearedWithNull()
        {
            RegSettingData.StandaloneResult = "result";
            Assert.Equal("result", RegSettingData.StandaloneResult);
            // Assigning null clears the static value, so it reads back as null.
            RegSettingData.StandaloneResult = null;
            Assert.Null(RegSettingData.StandaloneResult);
        }

        [Fact]
        public void StoredPasswordReadsBack()
        {
            // AddMutexDBWindow stores the password encrypted with the catalog name as the key.
            var data = new SystemSettingData();
            SystemSettingData.Initialize(ref data);
            data.MutexInitialCatalog = "ObmeLixDB";
            // The password is encrypted with the UTF-8 bytes of the catalog name as the key and
            // stored as hex. MutexDecryptPassword reads it back using the current catalog.
            data.MutexPassword = Utility.ByteToHex(Utility.EncryptString("s3cret-パス", Encoding.UTF8.GetBytes(data.MutexInitialCatalog)));

            Assert.NotEqual("s3cret-パス", data.MutexPassword);
            Assert.Equal("s3cret-パス", data.MutexDecryptPassword);

            // Another catalog is another key: the password does not come back.
            data.MutexInitialCatalog = "OtherDB";
            data.ClearSQLServerPassword();
            Assert.NotEqual("s3cret-パス", data.MutexDecryptPassword);
        }
    }
}
