using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ObmeLix.Tests
{
    /// <summary>
    /// vsftpd on 127.0.0.1 with anonymous upload into pub/, its config and root in a temp folder.
    /// </summary>
    public sealed class FtpServer : IDisposable
    {
        private readonly Process process;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "obmelix-ftp-" + Guid.NewGuid().ToString("N"));

        public FtpServer()
        {
            int port = FreePort();
            Directory.CreateDirectory(Path.Combine(folder, "root", "pub"));
            Directory.CreateDirectory(Path.Combine(folder, "empty"));
            Run("chown", "ftp \"" + Path.Combine(folder, "root", "pub") + "\"");
            Run("chmod", "755 \"" + folder + "\" \"" + Path.Combine(folder, "root") + "\"");
            string config = Path.Combine(folder, "vsftpd.conf");
            File.WriteAllText(config, string.Join("\n",
                "listen=YES", "listen_address=127.0.0.1", "listen_port=" + port, "background=NO",
                "anonymous_enable=YES", "local_enable=NO", "no_anon_password=YES", "write_enable=YES",
                "anon_upload_enable=YES", "anon_mkdir_write_enable=YES", "anon_other_write_enable=YES",
                "anon_umask=022", "anon_root=" + Path.Combine(folder, "root"), "seccomp_sandbox=NO",
                "secure_chroot_dir=" + Path.Combine(folder, "empty"), "pasv_enable=YES", "pasv_address=127.0.0.1", ""));
            process = Process.Start(new ProcessStartInfo("/usr/sbin/vsftpd", "\"" + config + "\"") { UseShellExecute = false });
            Root = string.Format("ftp://127.0.0.1:{0}/pub", port);
            for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(100);
        }

        /// <summary> The writable folder, as an FTP URI. </summary>
        public string Root { get; private set; }

        /// <summary> The writable folder on disk, as a share sees it. </summary>
        public string Folder { get { return Path.Combine(folder, "root", "pub"); } }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            Run("rm", "-rf \"" + folder + "\"");
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool Listening(int port)
        {
            try
            {
                using (var client = new TcpClient()) { client.Connect(IPAddress.Loopback, port); return true; }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private static void Run(string file, string args)
        {
            Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }).WaitForExit();
        }
    }
}
