// Stand-in for CADSUPER's converter CvFx22Fx.exe (not in the code base), which lists and rewrites
// the references kept in a CADSUPER document (.CSD, .CSP, .CST). Here a document is a UTF-8 text
// file holding one referenced path per line; blank lines are skipped. Only the two switches the
// suite uses are understood:
//   CvFx22Fx.exe /SM_CSWGET "<document>"                 prints the references, comma-separated
//   CvFx22Fx.exe /SM_CSWSET "<document>" "<old>" "<new>"  replaces the reference <old> by <new>
// Exit codes: 0 done, 1 bad arguments, 2 document missing or unreadable, 3 reference not found.
// Messages go to standard error, so standard output carries only the list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CvFx22Fx
{
    internal static class Program
    {
        private const int ExitOk = 0;
        private const int ExitUsage = 1;
        private const int ExitDocument = 2;
        private const int ExitNotFound = 3;

        private static int Main(string[] args)
        {
            if (args.Length == 2 && string.Equals(args[0], "/SM_CSWGET", StringComparison.OrdinalIgnoreCase))
            {
                return Get(args[1]);
            }
            if (args.Length == 4 && string.Equals(args[0], "/SM_CSWSET", StringComparison.OrdinalIgnoreCase))
            {
                return Set(args[1], args[2], args[3]);
            }
            Console.Error.WriteLine("usage: CvFx22Fx /SM_CSWGET \"document\" | /SM_CSWSET \"document\" \"old\" \"new\"");
            return ExitUsage;
        }

        private static int Get(string document)
        {
            List<string> lines;
            if (!Read(document, out lines)) return ExitDocument;
            // No line break after the list: the caller splits the whole output by commas.
            Console.Write(string.Join(",", lines.Where(line => line.Length > 0)));
            return ExitOk;
        }

        private static int Set(string document, string oldPath, string newPath)
        {
            if (oldPath.Length == 0 || newPath.Length == 0)
            {
                Console.Error.WriteLine("empty reference path");
                return ExitUsage;
            }
            List<string> lines;
            if (!Read(document, out lines)) return ExitDocument;

            bool found = false;
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].Length > 0 && SamePath(lines[i], oldPath))
                {
                    lines[i] = newPath;
                    found = true;
                }
            }
            if (!found)
            {
                Console.Error.WriteLine("reference not found: " + oldPath);
                return ExitNotFound;
            }
            try
            {
                File.WriteAllLines(document, lines, new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return ExitDocument;
            }
            return ExitOk;
        }

        private static bool Read(string document, out List<string> lines)
        {
            lines = null;
            try
            {
                lines = File.ReadAllLines(document, Encoding.UTF8).Select(line => line.Trim()).ToList();
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message + ": " + document);
                return false;
            }
        }

        // Windows paths: letter case and the kind of separator do not matter, nor a trailing one.
        private static bool SamePath(string path1, string path2)
        {
            return string.Equals(Normalize(path1), Normalize(path2), StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string path)
        {
            return path.Replace('/', '\\').TrimEnd('\\');
        }
    }
}
