/*
 * Adds reference listing and reference replacement to the search operations inherited from
 * TLLibSWSearch. Each call creates a new SWDocumentManager and disposes of it when the call
 * returns, and keepModified is passed on as the request to restore the file's write time.
 */
using System.Collections.Generic;
using ObmeLix.Common;
using ObmeLix.DocumentManager;

namespace ObmeLix
{
    public class TLLibSWReplace : TLLibSWSearch, Addin.TLLibReplace
    {
        public bool GetReferences(string filepath, out List<StringPair> result)
        {
            using (var manager = new SWDocumentManager()) { return manager.GetReferenceList(filepath, out result); }
        }
        public bool ReplaceReferencePath(string filepath, IEnumerable<StringPair> replacepath, bool keepModified, out string errorref)
        {
            using (var manager = new SWDocumentManager()) { return manager.ReplaceReferencePath(filepath, replacepath, keepModified, out errorref); }
        }
    }
}
