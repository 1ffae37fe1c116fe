using System;
using System.IO;
using ObmeLix.Common;
using Xunit;

namespace ObmeLix.Tests
{
    public class FtpTests : IClassFixture<FtpServer>, IDisposable
    {
        private const string User = "anonymous";
        private const string Password = "test@localhost";
        private readonly FtpServer server;
        private readonly string local = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obmelix-" + Guid.NewGuid().ToString("N"))).FullName;

        public FtpTests(FtpServer server)
        {
            this.server = server;
            FTPIO.Initialize(true, true);
        }

        public void Dispose()
        {
            Directory.Delete(local, true);
        }

        [Fact]
        public void UploadListDownloadDelete()
        {
            string folder = FTPIO.CombinePath(server.Root, "Design/Parts");
            string source = Path.Combine(local, "bolt.txt");
            File.WriteAllText(source, "M8 x 20");

            // UploadFile makes the missing folders on its way.
            Assert.True(FTPIO.UploadFile(source, FTPIO.CombinePath(folder, "bolt.txt"), User, Password, null));
            Assert.True(FTPIO.ExistsFolder(folder, User, Password));
            Assert.True(FTPIO.ExistFile(FTPIO.CombinePath(folder, "bolt.txt"), User, Password));

            long size = 0;
            string copy = Path.Combine(local, "work", "bolt.txt");
            Assert.True(FTPIO.DownloadFile(FTPIO.CombinePath(folder, "bolt.txt"), copy, User, Password, null, ref size));
            Assert.Equal("M8 x 20", File.ReadAllText(copy));
            Assert.Equal(7, size);
            Assert.False(File.Exists(copy + ".smtmp"));

            Assert.True(FTPIO.MoveFile(FTPIO.CombinePath(folder, "bolt.txt"), FTPIO.CombinePath(server.Root, "Design/Old/bolt#1.txt"), User, Password, null));
            Assert.False(FTPIO.ExistFile(FTPIO.CombinePath(folder, "bolt.txt"), User, Password));
            Assert.True(FTPIO.ExistFile(FTPIO.CombinePath(server.Root, "Design/Old/bolt#1.txt"), User, Password));

            Assert.True(FTPIO.DeleteFile(FTPIO.CombinePath(server.Root, "Design/Old/bolt#1.txt"), User, Password));
            Assert.True(FTPIO.DeleteDirectory(FTPIO.CombinePath(server.Root, "Design/Old"), User, Password));
            Assert.True(FTPIO.DeleteDirectory(folder, User, Password));
            Assert.False(FTPIO.ExistsFolder(folder, User, Password));
        }

        [Fact]
        public void MissingFileIsAnError()
        {
            Error.Init();
            long size = 0;
            string target = Path.Combine(local, "none.txt");
            Assert.False(FTPIO.DownloadFile(FTPIO.CombinePath(server.Root, "none.txt"), target, User, Password, null, ref size));
            Assert.False(File.Exists(target));
            Assert.False(File.Exists(target + ".smtmp"));
            Assert.True(Error.HasError);
        }

        [Fact]
        public void MoveOntoItselfAndRefusedLogin()
        {
            string source = Path.Combine(local, "nut.txt");
            File.WriteAllText(source, "M8");
            string remote = FTPIO.CombinePath(server.Root, "Same/nut.txt");
            Assert.True(FTPIO.UploadFile(source, remote, User, Password, null));
            // A move or rename onto the file itself keeps the file.
            Assert.True(FTPIO.MoveFile(remote, remote, User, Password, null));
            Assert.True(FTPIO.RenameFile(remote, remote, User, Password));
            Assert.True(FTPIO.ExistFile(remote, User, Password));

            // The server refuses the login, so every folder check up to the host root fails.
            Assert.False(FTPIO.UploadFile(source, FTPIO.CombinePath(server.Root, "Other/nut.txt"), "nobody", "wrong", null));
        }
    }
}
