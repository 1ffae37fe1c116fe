/*
 * Defines the contracts an add-in implements. TLLibSearch reports whether it handles a file and
 * lists the references in it. TLLibReplace extends that: it lists references as key/value pairs
 * and rewrites them. TLLibMutex receives one callback for each file operation, each given the
 * server path and the local path.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.IO.Compression;
using ObmeLix.Common;

namespace ObmeLix.Addin {
    public interface TLLibSearch {
        bool IsEnable(string filepath);
        bool GetReferences(string filepath, out List<string> result);
    }    

    public interface TLLibReplace : TLLibSearch {
        /// <summary>
        /// This overloads the inherited GetReferences only by the type of its out parameter, so an
        /// implementer has to supply both the string-list form and the pair-list form.
        /// </summary>
        bool GetReferences(string filepath, out List<StringPair> result);
        bool ReplaceReferencePath(string filepath, IEnumerable<StringPair> replacepath, bool keepModified, out string errorref);
    }

    public abstract class TLLibMutex {
        public abstract void OnDownload(string serverpath, string localpath);

        public abstract void OnUpload(string serverpath, string localpath);

        public abstract void OnCheckout(string serverpath, string localpath);

        public abstract void OnCheckin(string serverpath, string localpath);

        public abstract void OnCancelCheckout(string serverpath, string localpath);

        public abstract void OnDelete(string serverpath, string localpath);
    }
}
