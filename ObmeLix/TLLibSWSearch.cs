/*
 * Answers search requests for .SLDASM, .SLDPRT and .SLDDRW files. IsEnable matches the file's
 * extension against that list ignoring case, and each property or reference lookup opens a new
 * SWDocumentManager for a single call. Custom properties come back as one flat list covering the
 * document and each of its configurations.
 */
using System.Collections.Generic;
using System.Linq;
using ObmeLix.Common;
using ObmeLix.DocumentManager;

namespace ObmeLix
{
    public class TLLibSWSearch : Addin.TLLibSearch
    {
        private string[] supportExts = new string[] { ".SLDASM", ".SLDPRT", ".SLDDRW" };

        public bool IsEnable(string filepath)
        {
            var ext = PathIO.GetFileExt(filepath);
            return supportExts.Any(support => string.Compare(ext, support, true) == 0);
        }
        public bool GetCustomProperties(string filepath, out List<StringPair> result)
        {
            using (var manager = new SWDocumentManager()) { return manager.GetAllCustomPropertyList(filepath, out result); }
        }
        public bool GetReferences(string filepath, out List<string> result)
        {
            using (var manager = new SWDocumentManager()) { return manager.GetReferenceList(filepath, out result); }
        }
    }
}
