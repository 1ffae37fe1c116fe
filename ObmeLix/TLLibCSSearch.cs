/*
 * Lists the references held in .CSD, .CSP and .CST files by running CvFx22Fx.exe from the install
 * directory with its get command and splitting the text it prints on commas. IsEnable picks files
 * by extension, and custom properties are not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLix.Addin;
using ObmeLix.Common;
using System.Diagnostics;

namespace ObmeLix
{
    public class TLLibCSSearch : TLLibSearch
    {
        /// <summary>
        /// IsEnable compares against these case-insensitively, so ".csd" also matches.
        /// </summary>
        private string[] supportExts = new string[]
        {
            ".CSD",
            ".CSP",
            ".CST"
        };

        public bool IsEnable(string filepath)
        {
            string ext = PathIO.GetFileExt(filepath);
            return this.supportExts.Any(support => { return (string.Compare(ext, support, true) == 0); });
        }

        /// <summary>
        /// Always reports no support: result is null and the return is false.
        /// </summary>
        public bool GetCustomProperties(string filepath, out List<StringPair> result)
        {
            result = null;
            return false;
        }

        /// <summary>
        /// The result is never null. It stays empty on any failure, and exceptions are logged with
        /// the file path and turned into false.
        /// </summary>
        public bool GetReferences(string filepath, out List<string> result)
        {
            result = new List<string>();
            try
            {
                if (string.IsNullOrEmpty(filepath)) return false;
                if (!PathIO.ExistsFile(filepath)) return false;
                string cvfx22exe = PathIO.CombinePath(Const.InstallDir, "CvFx22Fx.exe");
                if (string.IsNullOrEmpty(cvfx22exe)) return false;
                if (!PathIO.ExistsFile(cvfx22exe)) return false;

                string output = string.Empty;
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = cvfx22exe;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardInput = false;
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.Arguments = string.Format("/SM_CSWGET \"{0}\"", filepath);
                    p.Start();
                    output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0) return false;
                }

                if (string.IsNullOrEmpty(output)) return false;
                // For output "a.cst,b.csd" the list holds "a.cst" and "b.csd"; entries are not
                // trimmed.
                result = output.Split(',').ToList<string>();
                // Split on non-empty text yields at least one entry, so this is true once the
                // empty-output check has passed.
                return (result.Count > 0);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Log.WriteLine(filepath);
                return false;
            }
        }
    }
}
