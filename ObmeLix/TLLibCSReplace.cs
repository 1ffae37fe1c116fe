/*
 * Rewrites the reference paths stored in a supported file by running CvFx22Fx.exe from the install
 * directory with its set command, and uses the inherited reference reader to check the file before
 * and after. The public method applies a sequence of old-to-new pairs one tool run at a time and
 * can put the file's last write time back afterwards. The private method treats an absent old path
 * as nothing to do, and otherwise counts a run as successful only when re-reading shows the change
 * took effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObmeLix.Addin;
using ObmeLix.Common;
using System.Diagnostics;

namespace ObmeLix
{
    public class TLLibCSReplace : TLLibCSSearch, TLLibReplace
    {
        /// <summary>
        /// Each reference from the string-list overload becomes a pair with the same path as key
        /// and value, so each starts as an identity mapping; on failure the result stays empty.
        /// </summary>
        public bool GetReferences(string filepath, out List<StringPair> result)
        {
            result = new List<StringPair>();
            List<string> refs;
            if (!GetReferences(filepath, out refs)) return false;
            result.AddRange(refs.Select(path => { return new StringPair(path, path); }));
            return true;
        }

        public bool ReplaceReferencePath(string filepath, IEnumerable<StringPair> replacepath, bool keepModified, out string errorref)
        {
            errorref = string.Empty;
            try
            {
                DateTime lastWriteTime;
                // Without a readable timestamp there is nothing to restore, so restoring is
                // switched off.
                if (PathIO.GetLastWriteTime(filepath, out lastWriteTime) == false)
                {
                    keepModified = false;
                }
                // Pairs run in order and stop at the first failure, whose old path goes to
                // errorref; replacements already made stay in the file.
                foreach (StringPair pair in replacepath)
                {
                    if (ReplaceReferencePath(filepath, pair.Key, pair.Value) == false)
                    {
                        errorref = pair.Key;
                        return false;
                    }
                }
                // This runs only after every pair has been applied, so the tool's own writes do
                // not leave a new modified time.
                if (keepModified)
                {
                    PathIO.SetLastWriteTime(filepath, lastWriteTime);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Log.WriteLine(filepath);
                return false;
            }
        }

        /// <summary>
        /// Returns false for empty arguments, a missing file or tool, a nonzero exit code or a
        /// failed check, and true without running the tool when the old path is not referenced.
        /// </summary>
        private bool ReplaceReferencePath(string filepath, string beforeRefPath, string afterRefPath)
        {
            try
            {
                if (string.IsNullOrEmpty(beforeRefPath)) return false;
                if (string.IsNullOrEmpty(afterRefPath)) return false;
                if (string.IsNullOrEmpty(filepath)) return false;
                if (!PathIO.ExistsFile(filepath)) return false;
                string cvfx22exe = PathIO.CombinePath(Const.InstallDir, "CvFx22Fx.exe");
                if (string.IsNullOrEmpty(cvfx22exe)) return false;
                if (!PathIO.ExistsFile(cvfx22exe)) return false;

                List<string> befores;
                // If the references cannot be read, the call counts as nothing to replace and
                // returns true.
                if (!GetReferences(filepath, out befores)) return true;
                if (!befores.Any(path => { return PathIO.Equal(path, beforeRefPath); })) return true;

                string output = string.Empty;
                using (Process p = new Process())
                {
                    p.StartInfo.FileName = cvfx22exe;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardInput = false;
                    p.StartInfo.CreateNoWindow = true;
                    // Each path is quoted so that paths containing spaces reach the tool as single
                    // arguments.
                    p.StartInfo.Arguments = string.Format("/SM_CSWSET \"{0}\" \"{1}\" \"{2}\"", filepath, beforeRefPath, afterRefPath);
                    p.Start();
                    // Standard output is read to the end before WaitForExit so a full output pipe
                    // cannot stall the child process.
                    output = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0) return false;
                }
                // When the old and new paths are equal, the old path can never disappear, so the
                // exit code alone decides the result.
                if (PathIO.Equal(beforeRefPath, afterRefPath)) return true;

                List<string> afters;
                if (!GetReferences(filepath, out afters)) return false;
                // The check passes only if the old path is gone and the new path is present.
                return (!afters.Any(path => { return PathIO.Equal(path, beforeRefPath); })
                    && afters.Any(path => { return PathIO.Equal(path, afterRefPath); }));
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
