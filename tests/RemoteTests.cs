/*
 * Starts DialogServer.exe from the test assembly's folder with redirected standard input and
 * output, and calls its file dialogs through a remoting proxy. The server's "ready" line must be
 * read before AppCtrl registers the channel, or the proxy has nothing to talk to. After the
 * channel is unregistered, closing standard input is what the test expects to make the server
 * exit.
 */
using System.Diagnostics;
using System.IO;
using ObmeLix.Common;
using ObmeLix.Remote;
using Xunit;

namespace ObmeLix.Tests
{
    public class RemoteTests
    {
        [Fact]
        public void FileDialogIsAnsweredByTheServingProcess()
        {
            var info = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(RemoteTests).Assembly.Location), "DialogServer.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (var process = Process.Start(info))
            {
                Assert.Equal("ready", process.StandardOutput.ReadLine());
                var app = new AppCtrl(TLFileDialogData.Server);
                var data = (TLFileDialogData)app.RegisterChannel(typeof(TLFileDialogData));
                string folder = Path.GetTempPath();
                // The answered path joins the folder, the given name and the given extension, so
                // "drawing" with "SLDDRW" becomes "drawing.SLDDRW".
                Assert.True(data.ShowFileOpenDialog("drawing", folder, "SLDDRW", out string path));
                Assert.Equal(Path.Combine(folder, "drawing.SLDDRW"), path);
                // The serving program answers no folder dialog.
                Assert.False(data.ShowFolderBrowserDialog("target", folder, out path));
                Assert.Equal(string.Empty, path);
                app.UnregisterChannel();
                process.StandardInput.Close();
                // The test fails if the server is still running 10 seconds after its input is
                // closed.
                Assert.True(process.WaitForExit(10000));
            }
        }
    }
}
