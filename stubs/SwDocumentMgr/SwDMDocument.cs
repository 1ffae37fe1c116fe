// Stand-in for a SOLIDWORKS Document Manager document (SwDocumentMgr): a part, assembly or drawing
// kept as a small UTF-8 XML file under its usual extension, holding what the callers read and
// rewrite:
//   <document>
//     <property name="Title" type="swDmCustomInfoText">Bracket</property>
//     <configuration name="Default">
//       <property name="Cost" type="swDmCustomInfoNumber">12</property>
//     </configuration>
//     <reference path="C:\Work\bracket.SLDPRT" />
//     <reference path="Part1^Assem1.sldprt" virtual="true" />
//   </document>
// A property without a type is text. A reference is a full path; virtual="true" marks a component
// stored inside the document.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SwDocumentMgr
{
    internal class SwDMDocumentClass : ISwDMDocument, ISwDMDocument13
    {
        internal const string RootName = "document";
        internal const string PROPERTY = "property";
        internal const string CONFIGURATION = "configuration";
        internal const string NAME = "name";
        internal const string TYPE = "type";
        const string REFERENCE = "reference";
        const string PATH = "path";
        const string VIRTUAL = "virtual";

        private XDocument xml;
        private string filepath;
        private bool readOnly;
        /// <summary>
        /// The paths the last GetAllExternalReferences4 call returned, one for each reference.
        /// </summary>
        private string[] resolved = new string[0];

        public SwDMDocumentClass(string filepath, XDocument xml, bool readOnly)
        {
            this.filepath = filepath;
            this.xml = xml;
            this.readOnly = readOnly;
        }

        private XElement Root
        {
            get
            {
                if (xml == null) throw new InvalidOperationException("The document is closed.");
                return xml.Root;
            }
        }

        public ISwDMConfigurationMgr ConfigurationManager
        {
            get { return new SwDMConfigurationMgrClass(Root); }
        }

        /// <summary>
        /// Every reference whose stored path, or the path it last resolved to, equals the original
        /// (ignoring case) is rewritten. An unknown original changes nothing.
        /// </summary>
        public void ReplaceReference(string OriginalReference, string ReplacementReference)
        {
            var references = Root.Elements(REFERENCE).ToList();
            for (int i = 0; i < references.Count; i++)
            {
                var stored = (string)references[i].Attribute(PATH);
                var last = i < resolved.Length ? resolved[i] : null;
                if (SamePath(stored, OriginalReference) || SamePath(last, OriginalReference))
                {
                    references[i].SetAttributeValue(PATH, ReplacementReference);
                }
            }
        }

        public string GetCustomProperty(string FieldName, out SwDmCustomInfoType type)
        {
            return SwDMCustomProperties.Get(Root, FieldName, out type);
        }

        /// <summary>
        /// Only an existing property is changed, as adding one is a separate call in the Document
        /// Manager.
        /// </summary>
        public void SetCustomProperty(string FieldName, string newValue)
        {
            var property = SwDMCustomProperties.Find(Root, FieldName);
            if (property != null) property.Value = newValue ?? string.Empty;
        }

        public object GetCustomPropertyNames()
        {
            return SwDMCustomProperties.Names(Root);
        }

        public void CloseDoc()
        {
            xml = null;
            resolved = new string[0];
        }

        public SwDmDocumentSaveError Save()
        {
            if (readOnly) return SwDmDocumentSaveError.swDmDocumentSaveErrorReadOnly;
            return Write(filepath);
        }

        /// <summary>
        /// The document continues as the saved file, which can then be saved in place.
        /// </summary>
        public SwDmDocumentSaveError SaveAs(string saveName)
        {
            if (string.IsNullOrEmpty(saveName)) return SwDmDocumentSaveError.swDmDocumentSaveErrorFail;
            var error = Write(saveName);
            if (error == SwDmDocumentSaveError.swDmDocumentSaveErrorNone)
            {
                filepath = saveName;
                readOnly = false;
            }
            return error;
        }

        /// <summary>
        /// Each reference is looked up by file name in the search paths of the option, in order,
        /// and then at its stored path. One that is found nowhere is returned with its stored path
        /// and the broken status; a virtual component is always found.
        /// </summary>
        public object GetAllExternalReferences4(SwDMSearchOption pSrcOption, out object brokenRefVar, out object IsVirtual, out object TimeStamp)
        {
            var searchPaths = pSrcOption is SwDMSearchOptionClass ? ((SwDMSearchOptionClass)pSrcOption).SearchPaths : Enumerable.Empty<string>();
            var references = Root.Elements(REFERENCE).ToList();
            var files = new string[references.Count];
            var status = new int[references.Count];
            var virtuals = new bool[references.Count];
            var times = new DateTime[references.Count];
            for (int i = 0; i < references.Count; i++)
            {
                var stored = (string)references[i].Attribute(PATH) ?? string.Empty;
                virtuals[i] = (bool?)references[i].Attribute(VIRTUAL) ?? false;
                var found = virtuals[i] ? stored : Resolve(stored, searchPaths);
                files[i] = found ?? stored;
                status[i] = (int)(found != null ? SwDmReferenceStatus.swDmReferenceStatusOK : SwDmReferenceStatus.swDmReferenceStatusBroken);
                times[i] = found != null && !virtuals[i] ? File.GetLastWriteTime(found) : DateTime.MinValue;
            }
            resolved = files.ToArray();
            brokenRefVar = status;
            IsVirtual = virtuals;
            TimeStamp = times;
            return files;
        }

        private static string Resolve(string stored, IEnumerable<string> searchPaths)
        {
            // The stored path can come from Windows, so both separators end the folder part.
            var name = stored.Substring(stored.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            if (string.IsNullOrEmpty(name)) return null;
            foreach (var searchPath in searchPaths)
            {
                var candidate = Path.Combine(searchPath, name);
                if (File.Exists(candidate)) return candidate;
            }
            if (Path.IsPathRooted(stored) && File.Exists(stored)) return stored;
            return null;
        }

        private static bool SamePath(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1) || string.IsNullOrEmpty(path2)) return false;
            return string.Compare(path1, path2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        private SwDmDocumentSaveError Write(string path)
        {
            try
            {
                Root.Document.Save(path);
                return SwDmDocumentSaveError.swDmDocumentSaveErrorNone;
            }
            catch (IOException) { return SwDmDocumentSaveError.swDmDocumentSaveErrorFail; }
            catch (UnauthorizedAccessException) { return SwDmDocumentSaveError.swDmDocumentSaveErrorFail; }
        }
    }

    internal class SwDMConfigurationMgrClass : ISwDMConfigurationMgr
    {
        private readonly XElement document;

        public SwDMConfigurationMgrClass(XElement document)
        {
            this.document = document;
        }

        private IEnumerable<XElement> Configurations
        {
            get { return document.Elements(SwDMDocumentClass.CONFIGURATION); }
        }

        public int GetConfigurationCount()
        {
            return Configurations.Count();
        }

        /// <summary>
        /// Names are compared ignoring case. An unknown name gives null.
        /// </summary>
        public ISwDMConfiguration GetConfigurationByName(string ConfigurationName)
        {
            var configuration = Configurations.FirstOrDefault(element => string.Compare((string)element.Attribute(SwDMDocumentClass.NAME), ConfigurationName, StringComparison.OrdinalIgnoreCase) == 0);
            return configuration == null ? null : new SwDMConfigurationClass(configuration);
        }

        public object GetConfigurationNames()
        {
            return Configurations.Select(element => (string)element.Attribute(SwDMDocumentClass.NAME) ?? string.Empty).ToArray();
        }
    }

    internal class SwDMConfigurationClass : ISwDMConfiguration
    {
        private readonly XElement configuration;

        public SwDMConfigurationClass(XElement configuration)
        {
            this.configuration = configuration;
        }

        public string GetCustomProperty(string FieldName, out SwDmCustomInfoType type)
        {
            return SwDMCustomProperties.Get(configuration, FieldName, out type);
        }

        public object GetCustomPropertyNames()
        {
            return SwDMCustomProperties.Names(configuration);
        }
    }

    internal static class SwDMCustomProperties
    {
        /// <summary>
        /// An exact name is preferred; otherwise the first name equal ignoring case.
        /// </summary>
        public static XElement Find(XElement owner, string name)
        {
            var properties = owner.Elements(SwDMDocumentClass.PROPERTY).ToList();
            return properties.FirstOrDefault(property => (string)property.Attribute(SwDMDocumentClass.NAME) == name)
                ?? properties.FirstOrDefault(property => string.Compare((string)property.Attribute(SwDMDocumentClass.NAME), name, StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// A missing property gives null and the unknown type.
        /// </summary>
        public static string Get(XElement owner, string name, out SwDmCustomInfoType type)
        {
            type = SwDmCustomInfoType.swDmCustomInfoUnknown;
            var property = Find(owner, name);
            if (property == null) return null;
            var typename = (string)property.Attribute(SwDMDocumentClass.TYPE);
            if (string.IsNullOrEmpty(typename)) type = SwDmCustomInfoType.swDmCustomInfoText;
            else if (!Enum.TryParse(typename, out type)) type = SwDmCustomInfoType.swDmCustomInfoUnknown;
            return property.Value;
        }

        /// <summary>
        /// Null when there are no properties, as the Document Manager answers.
        /// </summary>
        public static string[] Names(XElement owner)
        {
            var names = owner.Elements(SwDMDocumentClass.PROPERTY).Select(property => (string)property.Attribute(SwDMDocumentClass.NAME) ?? string.Empty).ToArray();
            return names.Length == 0 ? null : names;
        }
    }
}
