// Stand-in for the SOLIDWORKS Document Manager server (SwDocumentMgr): the class factory under the
// Document Manager's ProgId, the application it hands out and the search option object. Documents
// are the plain XML files SwDMDocument.cs describes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

namespace SwDocumentMgr
{
    /// <summary>
    /// Created by ProgId, as the Document Manager's class factory is.
    /// </summary>
    [ProgId("SwDocumentMgr.SwDMClassFactory")]
    public class SwDMClassFactoryClass : SwDMClassFactory
    {
        /// <summary>
        /// The key is handed on to the application as given; no key is checked here. An empty key
        /// gives no application.
        /// </summary>
        public ISwDMApplication GetApplication(string LicenseKey)
        {
            if (string.IsNullOrEmpty(LicenseKey)) return null;
            return new SwDMApplicationClass(LicenseKey);
        }
    }

    internal class SwDMApplicationClass : SwDMApplication4
    {
        public SwDMApplicationClass(string licenseKey)
        {
            LicenseKey = licenseKey;
        }

        public string LicenseKey { get; private set; }

        public SwDMSearchOption GetSearchOptionObject()
        {
            return new SwDMSearchOptionClass();
        }

        /// <summary>
        /// The whole file is read here and the file is not held open. A document opened with
        /// allowReadOnly, or from a read-only file, cannot be saved in place.
        /// </summary>
        public ISwDMDocument GetDocument(string FullPathName, SwDmDocumentType docType, bool allowReadOnly, out SwDmDocumentOpenError result)
        {
            if (string.IsNullOrEmpty(FullPathName) || !File.Exists(FullPathName))
            {
                result = SwDmDocumentOpenError.swDmDocumentOpenErrorFileNotFound;
                return null;
            }
            XDocument xml;
            bool readOnly;
            try
            {
                xml = XDocument.Load(FullPathName);
                readOnly = allowReadOnly || (File.GetAttributes(FullPathName) & FileAttributes.ReadOnly) != 0;
            }
            catch (XmlException)
            {
                result = SwDmDocumentOpenError.swDmDocumentOpenErrorNonSW;
                return null;
            }
            catch (IOException)
            {
                result = SwDmDocumentOpenError.swDmDocumentOpenErrorFail;
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                result = SwDmDocumentOpenError.swDmDocumentOpenErrorFail;
                return null;
            }
            if (xml.Root == null || xml.Root.Name != SwDMDocumentClass.RootName)
            {
                result = SwDmDocumentOpenError.swDmDocumentOpenErrorNonSW;
                return null;
            }
            result = SwDmDocumentOpenError.swDmDocumentOpenErrorNone;
            return new SwDMDocumentClass(FullPathName, xml, readOnly);
        }
    }

    /// <summary>
    /// Folders searched, in the order added, for a referenced file by its name before the path
    /// stored in the document is tried.
    /// </summary>
    internal class SwDMSearchOptionClass : SwDMSearchOption
    {
        private readonly List<string> searchPaths = new List<string>();

        public void AddSearchPath(string Path)
        {
            if (!string.IsNullOrEmpty(Path)) searchPaths.Add(Path);
        }

        public IEnumerable<string> SearchPaths
        {
            get { return searchPaths.AsReadOnly(); }
        }
    }
}
