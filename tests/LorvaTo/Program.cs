using System;
using System.IO;

namespace ObmeLix.Tests
{
    /// <summary>
    /// Stands where the add-in starts LorvaTo.exe: it writes its arguments, one a line, to
    /// LorvaTo.args beside itself and exits with 0, so a test reads what the command passed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            File.WriteAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LorvaTo.args"), args);
        }
    }
}
