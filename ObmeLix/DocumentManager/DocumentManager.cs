/*
 * Reads and rewrites CAD documents through the SwDocumentMgr COM library: it lists configurations,
 * custom properties and external references, writes custom properties, and points references at
 * new files. The reading and writing methods open a file with OpenDocument, work on the returned
 * document while holding the static lockobject, and close it in a finally block, so only one
 * document is handled at a time. When the library did not load, the file cannot be opened or a COM
 * call throws, they log the exception and the path and return false instead of throwing. Reference
 * replacement, and a custom-property save that cannot be done in place, write to a randomly named
 * file in the document's own folder and then copy that file over the original.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ObmeLix.Common;

namespace ObmeLix.DocumentManager
{
    /// <summary>
    /// Base for the document managers: it wraps two shlwapi path functions and holds the lock
    /// shared by every manager, and its Dispose does nothing so that subclasses can override it.
    /// </summary>
    public abstract class DocumentManager : IDisposable
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        protected static extern bool PathRelativePathTo([Out] StringBuilder pszPath, [In] string pszFrom, [In] FileAttributes dwAttrFrom, [In] string pszTo, [In] FileAttributes dwAttrTo);
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        protected static extern IntPtr PathCombine([Out] StringBuilder lpszDest, string lpszDir, string lpszFile);
        /// <summary>
        /// Static, so one lock is shared by every instance of every subclass, and document calls
        /// are serialized across the whole process rather than per manager.
        /// </summary>
        protected static object lockobject = new object();

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Asks PathRelativePathTo for a path from basePath, treated as a folder, to absolutePath,
        /// treated as a file; for example C:\a\b and C:\a\c\d.txt give ..\c\d.txt. On failure
        /// relativePath stays empty and the method returns false.
        /// </summary>
        protected bool GetRelativePath(string basePath, string absolutePath, out string relativePath)
        {
            relativePath = string.Empty;
            var path = new StringBuilder(2048);
            var result = PathRelativePathTo(path, basePath, FileAttributes.Directory, absolutePath, FileAttributes.Normal);
            if (result) { relativePath = path.ToString(); }
            return result;
        }
        /// <summary>
        /// Joins basePath and relativePath with PathCombine, which also resolves . and .. segments,
        /// so C:\a\b with ..\c\d.txt gives C:\a\c\d.txt. PathCombine returns a null pointer on
        /// failure, which becomes false with an empty absolutePath.
        /// </summary>
        protected bool GetAbsolutePath(string basePath, string relativePath, out string absolutePath)
        {
            absolutePath = string.Empty;
            var path = new StringBuilder(2048);
            var result = PathCombine(path, basePath, relativePath) != IntPtr.Zero;
            if (result) absolutePath = path.ToString();
            return result;
        }
    }

    /// <summary>
    /// Implements the document operations with the SwDocumentMgr library, obtaining the application
    /// object once per instance; without it the operations return false.
    /// </summary>
    public class SWDocumentManager : DocumentManager
    {
        const string PROTOCOL = "://";
        const string FILE_PROTOCOL = "FILE://";

        /// <summary>
        /// Application object from the factory; it is null when creation failed or after Dispose,
        /// and the operations check for that before doing any work.
        /// </summary>
        protected SwDocumentMgr.SwDMApplication4 swDocumentManager;
        /// <summary>
        /// The class factory is created by its ProgId when the field is initialised,
        /// before the constructor body runs.
        /// </summary>
        protected SwDocumentMgr.SwDMClassFactory swClassFact = (SwDocumentMgr.SwDMClassFactory)Microsoft.VisualBasic.Interaction.CreateObject("SwDocumentMgr.SwDMClassFactory");

        const string LICENCE_CODE32 = "YOUR_32BIT_LICENSE_KEY";
        const string LICENCE_CODE64 = "YOUR_64BIT_LICENSE_KEY";

        /// <summary>
        /// Picks the licence code by process bitness and requests the application. The result is
        /// cast with as, so an object that is not SwDMApplication4 leaves the field null without
        /// throwing.
        /// </summary>
        public SWDocumentManager()
        {
            try { swDocumentManager = swClassFact.GetApplication(Environment.Is64BitProcess ? LICENCE_CODE64 : LICENCE_CODE32) as SwDocumentMgr.SwDMApplication4; }
            catch (Exception e)
            {
                Log.WriteLine(e.ToString());
                // Clearing both references sends OpenDocument and the public methods down their
                // early-return paths.
                swClassFact = null; swDocumentManager = null;
            }
        }

        /// <summary>
        /// Fills results with the document's configuration names. Returns false when the manager is
        /// missing, the file cannot be opened, the document reports zero configurations or a call
        /// throws.
        /// </summary>
        public bool GetConfigurationList(string filepath, out List<string> results)
        {
            results = new List<string>();
            if (swDocumentManager == null)
                return false;
            lock (lockobject)
            {
                var doc = OpenDocument(filepath);
                if (doc == null) return false;
                try
                {
                    if (doc.ConfigurationManager.GetConfigurationCount() == 0) return false;
                    results.AddRange(doc.ConfigurationManager.GetConfigurationNames() as string[]);
                    return true;
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString());
                    Log.WriteLine(filepath);
                    return false;
                }
                finally { try { if (doc != null) { doc.CloseDoc(); } } catch { } }
            }
        }
        /// <summary>
        /// Reads name/value pairs from the document itself when configname is null or empty, and
        /// otherwise from the named configuration. A name that matches no configuration returns
        /// false, while a document or configuration with no property names returns true with an
        /// empty list.
        /// </summary>
        public bool GetCustomPropertyList(string filepath, string configname, out List<StringPair> results)
        {
            results = new List<StringPair>();
            if (swDocumentManager == null)
                return false;
            lock (lockobject)
            {
                var doc = OpenDocument(filepath);
                if (doc == null) return false;
                try
                {

                    if (string.IsNullOrEmpty(configname))
                    {
                        var proparray = doc.GetCustomPropertyNames() as string[];
                        if (proparray != null)
                        {
                            foreach (var prop in proparray)
                            {
                                SwDocumentMgr.SwDmCustomInfoType type;
                                var val = doc.GetCustomProperty(prop, out type);
                                results.Add(new StringPair(prop, val));
                            }
                        }
                    }
                    else
                    {
                        var configuration = doc.ConfigurationManager.GetConfigurationByName(configname);
                        if (configuration == null) return false;
                        var proparray = configuration?.GetCustomPropertyNames() as string[];
                        if (proparray != null)
                        {
                            foreach (var prop in proparray)
                            {
                                SwDocumentMgr.SwDmCustomInfoType type;
                                var val = configuration.GetCustomProperty(prop, out type);
                                results.Add(new StringPair(prop, val));
                            }
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString());
                    Log.WriteLine(filepath);
                    return false;
                }
                finally { try { if (doc != null) { doc.CloseDoc(); } } catch { } }
            }
        }
        /// <summary>
        /// Collects the document-level properties and then those of each configuration into one
        /// flat list. The pairs carry no configuration name, so the same property name can appear
        /// once for the document and once for each configuration.
        /// </summary>
        public bool GetAllCustomPropertyList(string filepath, out List<StringPair> results)
        {
            results = new List<StringPair>();
            if (swDocumentManager == null)
                return false;
            lock (lockobject)
            {
                var doc = OpenDocument(filepath);
                if (doc == null) return false;
                try
                {
                    var proparray = doc.GetCustomPropertyNames() as string[];
                    if (proparray != null)
                    {
                        foreach (var prop in proparray)
                        {
                            SwDocumentMgr.SwDmCustomInfoType type;
                            var val = doc.GetCustomProperty(prop, out type);
                            results.Add(new StringPair(prop, val));
                        }
                    }
                    if (doc.ConfigurationManager.GetConfigurationCount() > 0)
                    {
                        var configarray = doc.ConfigurationManager.GetConfigurationNames() as string[];
                        foreach (var confname in configarray)
                        {
                            var config = doc.ConfigurationManager.GetConfigurationByName(confname);
                            // A configuration that cannot be fetched by its own name is skipped
                            // instead of failing the whole call.
                            if (config == null) { continue; }
                            var configpropary = config.GetCustomPropertyNames() as string[];
                            if (configpropary != null)
                            {
                                foreach (var prop in configpropary)
                                {
                                    SwDocumentMgr.SwDmCustomInfoType type;
                                    var val = config.GetCustomProperty(prop, out type); results.Add(new StringPair(prop, val));
                                }
                            }
                        }
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString());
                    Log.WriteLine(filepath);
                    return false;
                }
                finally { try { if (doc != null) { doc.CloseDoc(); } } catch { } }
            }
        }

        /// <summary>
        /// Only drops the COM references; afterwards the manager behaves as if creation had failed.
        /// </summary>
        public override void Dispose()
        {
            swClassFact = null; swDocumentManager = null;
        }

        /// <summary>
        /// Pairs each reference path of the document with the path reported for a temporary copy of
        /// the file in the system temp folder. It lists the original's references, copies the file
        /// under a random name, lists the copy's references and matches the two lists by index,
        /// building both lists with the search-path logic of the other overload.
        /// </summary>
        public bool GetReferenceList(string filepath, out List<StringPair> references)
        {
            references = new List<StringPair>();
            if (swDocumentManager == null)
                return false;
            List<string> refpaths = new List<string>();
            GetReferenceList(filepath, out refpaths);
            // With no references there is nothing to pair, so the call succeeds with an empty list
            // and no copy is made.
            if (refpaths.Count == 0) { return true; }
            // Keeps the original extension, because OpenDocument picks the document type from it
            // and rejects any other extension.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(filepath));
            try
            {
                File.Copy(filepath, path, true);
                List<string> copiedrefpaths = new List<string>();
                GetReferenceList(path, out copiedrefpaths);
                // Matching by index only works when both lists have the same length; otherwise the
                // call fails.
                if (refpaths.Count != copiedrefpaths.Count)
                    return false;
                for (int i = 0; i < refpaths.Count; i++)
                {
                    var refpath = refpaths[i];
                    var copiedrefpath = copiedrefpaths[i];
                    // A pair is kept only when the two file names match case-insensitively:
                    // ...\x.sldprt against ...\X.SLDPRT is kept, and against ...\y.sldprt it is
                    // dropped.
                    if (string.Compare(Path.GetFileName(refpath), Path.GetFileName(copiedrefpath), true) != 0)
                        continue;
                    references.Add(new StringPair(refpath, copiedrefpath));
                }
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLine(e.ToString());
                Log.WriteLine(filepath);
                return false;
            }
            finally
            {
                // The temp copy is removed whether the pairing succeeded, failed or threw.
                if (File.Exists(path)) File.Delete(path);
            }
        }

        /// <summary>
        /// Lists the document's references that are neither broken nor virtual, in two passes. The
        /// first pass uses a fresh search option. If it finds anything, the document's folder and
        /// the folder of each reference are added as search paths, and the references are read
        /// again into the output. Returns true for a document with no references; otherwise it
        /// returns true only if the second pass finds at least one.
        /// </summary>
        public bool GetReferenceList(string filepath, out List<string> references)
        {
            references = new List<string>();
            if (swDocumentManager == null)
                return false;
            lock (lockobject)
            {
                var doc = OpenDocument(filepath);
                if (doc == null) return false;
                try
                {
                    var option = swDocumentManager.GetSearchOptionObject();
                    var files = new List<string>();
                    // 文書内の外部参照を取得
                    GetReferenceList(doc, option, ref files);
                    if (files.Count == 0) return true;
                    // 外部参照のあるフォルダをパスに追加
                    option.AddSearchPath(PathIO.GetParentPath(filepath));
                    // Grouping by the lower-cased parent folder adds each folder once even when
                    // paths differ only in case; C:\A\p.sldprt and c:\a\q.sldprt give the single
                    // search path c:\a.
                    var groups = files.GroupBy(refpath => PathIO.GetParentPath(refpath).ToLower());
                    if (groups.Count() == 0) return true;
                    groups.ToList().ForEach(group => option.AddSearchPath(group.Key));
                    // 再度外部参照を取得
                    GetReferenceList(doc, option, ref references);
                    return references.Count > 0;
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString());
                    Log.WriteLine(filepath);
                    return false;
                }
                finally { try { if (doc != null) { doc.CloseDoc(); } } catch { } }
            }
        }

        /// <summary>
        /// Points references of filepath at new files and saves the result over the original. Each
        /// refInfos pair is matched to a reference by file name alone, ignoring case, and its Value
        /// becomes the new target. The document is saved to a random file beside the original and
        /// its references are read again and checked. Only then is that file copied over filepath,
        /// the replaced Key files deleted and, if requested, the old write time restored.
        /// </summary>
        public bool ReplaceReferencePath(string filepath, IEnumerable<StringPair> refInfos, bool restoreLastWriteTime, out string errRefPath)
        {
            errRefPath = string.Empty;
            if (refInfos.Count() == 0) return true;
            try
            {
                DateTime modifiedtime;
                if (!PathIO.GetLastWriteTime(filepath, out modifiedtime))//タイムスタンプ取得
                {
                    // When the original timestamp cannot be read there is nothing to restore, so
                    // the restore step is switched off.
                    restoreLastWriteTime = false;
                }
                lock (lockobject)
                {
                    // The save target sits in the original's folder, and the original extension is
                    // appended to the random name, so a name like k3j2x9a1.qwe becomes
                    // k3j2x9a1.qwe.SLDPRT.
                    var savedfilepath = GetRandomFilePath(Path.GetDirectoryName(filepath)) + Path.GetExtension(filepath);
                    try
                    {
                        var doc = OpenDocument(filepath);
                        if (doc == null) return false;
                        try
                        {
                            List<string> refpathlist = new List<string>();
                            GetReferenceList(doc, swDocumentManager.GetSearchOptionObject(), ref refpathlist);
                            // A document with no live references has nothing to replace and is
                            // left untouched.
                            if (refpathlist.Count == 0) return true;
                            List<string> replacepaths = new List<string>();
                            List<string> deletepaths = new List<string>();
                            foreach (var refpath in refpathlist)
                            {
                                var refname = PathIO.GetFileName(refpath);
                                // Every refInfos entry with the same file name as the reference is
                                // applied, so two entries for x.sldprt make two ReplaceReference
                                // calls on the same reference path.
                                foreach (var info in refInfos.Where(info => string.Compare(refname, PathIO.GetFileName(info.Key), true) == 0))
                                {
                                    // Entries with an empty source or target are ignored, and they
                                    // are neither deleted nor verified.
                                    if (string.IsNullOrEmpty(info.Key) || string.IsNullOrEmpty(info.Value))
                                        continue;
                                    doc.ReplaceReference(refpath, info.Value);//置換
                                    deletepaths.Add(info.Key);
                                    replacepaths.Add(info.Value);
                                }
                            }
                            // If no entry matched, the file is not saved, copied or changed, and
                            // the call succeeds.
                            if (replacepaths.Count == 0)
                            {
                                return true;
                            }
                            var error = doc.SaveAs(savedfilepath); //バック名で保存
                            // A save error is logged with both paths and the error code, and the
                            // original file is still unchanged at this point.
                            if (error != SwDocumentMgr.SwDmDocumentSaveError.swDmDocumentSaveErrorNone)
                            {
                                Log.WriteLine(string.Format("{0},{1},{2}", filepath, savedfilepath, error));
                                return false;
                            }
                            // 保存した文書の外部参照を取得
                            List<string> lastrefpathlist = new List<string>();
                            GetReferenceList(doc, swDocumentManager.GetSearchOptionObject(), ref lastrefpathlist);
                            // 置換対象が置き換わっているか確認
                            foreach (var replpath in replacepaths)
                            {
                                // Each new target must appear among the references read after
                                // saving, ignoring case. The first one missing is reported through
                                // errRefPath, and the original stays untouched because the copy
                                // has not happened yet.
                                if (!lastrefpathlist.Any(refpath => string.Compare(replpath, refpath, true) == 0))
                                {
                                    errRefPath = replpath; return false;
                                }
                            }
                            // 「現在有効」なファイルに保存した文書を上書き
                            File.Copy(savedfilepath, filepath, true);
                            // The old files go only once the rewritten document has replaced the original.
                            foreach (var key in deletepaths)
                            {
                                if (PathIO.ExistsFile(key))
                                {
                                    PathIO.DeleteFile(key, true);//置換対象ファイルが残っていたら削除
                                }
                            }
                            // The restore has to come after the copy, since the copy leaves
                            // filepath with the write time of the freshly saved file.
                            if (restoreLastWriteTime)
                                PathIO.SetLastWriteTime(filepath, modifiedtime);//タイムスタンプ復元
                            return true;
                        }
                        finally { if (doc != null) { doc.CloseDoc(); doc = null; } }
                    }
                    finally { if (File.Exists(savedfilepath)) { File.Delete(savedfilepath); } }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(e.ToString());
                Log.WriteLine(filepath);
                return false;
            }
        }

        /// <summary>
        /// Reads document-level properties into two dictionaries keyed by property name, ignoring
        /// case: one holds the values and the other the type names. A later name that differs only
        /// in case overwrites the earlier entry. Unlike the list overloads, a missing name array
        /// returns false.
        /// </summary>
        public bool GetCustomPropertyList(string filepath, out Dictionary<string, string> propvalue, out Dictionary<string, string> proptype)
        {
            propvalue = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            proptype = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            if (swDocumentManager == null)
                return false;
            lock (lockobject)
            {
                var doc = OpenDocument(filepath);
                if (doc == null) return false;
                try
                {
                    var proparray = doc.GetCustomPropertyNames() as string[];
                    if (proparray == null)
                        return false;
                    foreach (var prop in proparray)
                    {
                        SwDocumentMgr.SwDmCustomInfoType type;
                        var value = doc.GetCustomProperty(prop, out type);
                        propvalue[prop] = value;
                        // Stores the enum name, for example swDmCustomInfoText; a value outside
                        // the enum would be stored as its number.
                        proptype[prop] = type.ToString();
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString());
                    Log.WriteLine(filepath);
                    return false;
                }
                finally { try { if (doc != null) { doc.CloseDoc(); } } catch { } }
            }
        }
        /// <summary>
        /// Writes each pair as a document-level property and reads it back, returning false without
        /// saving if any value does not read back identically. It then tries to save in place. If
        /// that fails, it saves to a random file in the same folder, closes the document and copies
        /// that file over the original. propvalue is not changed.
        /// </summary>
        public bool SetCustomPropertyList(string filepath, ref Dictionary<string, string> propvalue)
        {
            lock (lockobject)
            {
                var doc = OpenDocument(filepath);
                if (doc == null) return false;
                string tempfile = GetRandomFilePath(Path.GetDirectoryName(filepath)) + Path.GetExtension(filepath);
                try
                {
                    foreach (var pv in propvalue)
                    {
                        doc.SetCustomProperty(pv.Key, pv.Value);
                        SwDocumentMgr.SwDmCustomInfoType type;
                        if (pv.Value != doc.GetCustomProperty(pv.Key, out type))
                        {
                            return false;
                        }
                    }
                    if (doc.Save() == SwDocumentMgr.SwDmDocumentSaveError.swDmDocumentSaveErrorNone)
                        return true;
                    if (doc.SaveAs(tempfile) != SwDocumentMgr.SwDmDocumentSaveError.swDmDocumentSaveErrorNone)
                    {
                        return false;
                    }
                    // Closing and clearing doc before the copy releases the document before
                    // filepath is overwritten, and stops the finally block from closing it a
                    // second time.
                    doc.CloseDoc();
                    doc = null;
                    File.Copy(tempfile, filepath, true);
                    return true;
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString());
                    Log.WriteLine(filepath);
                    return false;
                }
                finally
                {
                    try { if (doc != null) { doc.CloseDoc(); } if (File.Exists(tempfile)) { File.Delete(tempfile); } } catch { }
                }
            }
        }

        /// <summary>
        /// Opens a file as a document only for the three known extensions, compared
        /// case-insensitively; any other extension, a missing file, an empty path or an unusable
        /// manager gives null. The open error code is not inspected, and each caller closes the
        /// document it gets back.
        /// </summary>
        protected SwDocumentMgr.ISwDMDocument OpenDocument(string filepath)
        {
            if (swClassFact == null) return null;
            if (swDocumentManager == null) return null;
            if (string.IsNullOrEmpty(filepath)) return null;
            if (!File.Exists(filepath)) return null;
            try
            {
                SwDocumentMgr.SwDmDocumentOpenError error;
                var type = SwDocumentMgr.SwDmDocumentType.swDmDocumentUnknown;
                switch (Path.GetExtension(filepath).ToUpper())
                {
                    case ".SLDASM": type = SwDocumentMgr.SwDmDocumentType.swDmDocumentAssembly; break;
                    case ".SLDPRT": type = SwDocumentMgr.SwDmDocumentType.swDmDocumentPart; break;
                    case ".SLDDRW": type = SwDocumentMgr.SwDmDocumentType.swDmDocumentDrawing; break;
                    default: return null;
                }
                return swDocumentManager.GetDocument(filepath, type, true, out error);
            }
            catch (Exception e)
            {
                Log.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Appends the document's external references, as returned under option, to reflist,
        /// skipping broken and virtual ones and empty paths. Each path is replaced by its recased
        /// form when PathIO.TryRecasePath succeeds. Nothing is added unless the document supports
        /// ISwDMDocument13 and the path, status and virtual arrays all exist with equal lengths.
        /// Exceptions are logged and leave whatever was already appended.
        /// </summary>
        protected void GetReferenceList(SwDocumentMgr.ISwDMDocument swdocument, SwDocumentMgr.SwDMSearchOption option, ref List<string> reflist)
        {
            if (swdocument == null || option == null)
                return;
            try
            {
                var doc13 = swdocument as SwDocumentMgr.ISwDMDocument13;
                if (doc13 == null) return;
                object statusarrayvar;
                object isvirtualarrayvar;
                object timestamparrayvar;
                var filearray = doc13.GetAllExternalReferences4(option, out statusarrayvar, out isvirtualarrayvar, out timestamparrayvar) as Array;
                var statusarray = statusarrayvar as Array;
                var isvirtuals = isvirtualarrayvar as Array;
                if (filearray == null || statusarray == null || isvirtuals == null) return;
                if (filearray.Length != statusarray.Length || filearray.Length != isvirtuals.Length) return;
                for (int i = 0; i < filearray.Length; i++)
                {
                    if ((SwDocumentMgr.SwDmReferenceStatus)statusarray.GetValue(i) == SwDocumentMgr.SwDmReferenceStatus.swDmReferenceStatusBroken) continue;
                    if ((bool)isvirtuals.GetValue(i)) continue;
                    var path = filearray.GetValue(i).ToString();
                    if (string.IsNullOrEmpty(path)) continue;
                    string result;
                    if (PathIO.TryRecasePath(path, out result))
                    {
                        path = result;
                    }
                    reflist.Add(path);
                }
            }
            catch (Exception e) { Log.WriteLine(e.ToString()); }
        }

        /// <summary>
        /// Returns a path in dirpath whose random name does not exist yet, retrying until it finds
        /// a free one. No extension is added here; callers append one.
        /// </summary>
        protected string GetRandomFilePath(string dirpath)
        {
            string tmpPath = string.Empty;
            for (int i = 0; i < int.MaxValue; i++)
            {
                tmpPath = Path.Combine(dirpath, Path.GetRandomFileName());
                if (!File.Exists(tmpPath))
                {
                    break;
                }
            }
            return tmpPath;
        }

        /// <summary>
        /// Returns every index whose entry equals findpath, ignoring case; for example [A, b, a]
        /// searched for a gives [0, 2].
        /// </summary>
        protected List<int> GetFindIndexs(List<string> files, string findpath)
        {
            var idxs = new List<int>();
            for (int i = 0; i < files.Count; i++)
            {
                if (string.Compare(findpath, files[i], true) == 0)
                {
                    idxs.Add(i);
                }
            }
            return idxs;
        }
    }
}
