using System;
using System.IO;
using ObmeLix.Common;
using ObmeLix.Remote;

namespace ObmeLix.Tests
{
    /// <summary>
    /// Serves TLFileDialogData over IPC, as the program that shows the file dialogs does, with an
    /// open-file handler that answers without a window. It stops when its input closes.
    /// </summary>
    public static class DialogServer
    {
        public static int Main()
        {
            var data = new TLFileDialogData();
            data.OnShowFileOpenDialog += (string title, string initdir, string extname, out string outpath) =>
            {
                outpath = Path.Combine(initdir, title + "." + extname);
                return true;
            };
            if (!new AppCtrl(TLFileDialogData.Server).RegisterChannel(data)) return 1;
            Console.WriteLine("ready");
            Console.In.ReadLine();
            return 0;
        }
    }
}
