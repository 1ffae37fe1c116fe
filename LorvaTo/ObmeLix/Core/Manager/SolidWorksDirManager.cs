/*
 * Opens, lists and closes documents in a running SolidWorks instance over COM. The constructor
 * attaches to the instance, and each public method then returns false or does nothing while that
 * handle is null. OpenDocument avoids showing two documents with the same file name at once,
 * either by closing the older one or by asking the user. CloseDocument closes the documents that
 * match the given items together with every open document that references them, and reports both
 * to the caller so they can be reopened. Both methods read the visible documents through
 * GetOpendDocuments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using SolidWorks.Interop;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

using ObmeLix.Common;

using LorvaTo;

namespace ObmeLix.Core.Manager
{
    /// <summary>
    /// SolidWorks管理
    /// </summary>
    public class SolidWorksDirManager
    {
        /// <summary>
        /// SolidWorksApp
        /// </summary>
        private SldWorks swApp = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SolidWorksDirManager()
        {
            InitSWApp();
        }

        /// <summary>
        /// SWAppの初期化
        /// </summary>
        public void InitSWApp()
        {
            try
            {
                // A second registered ProgID is tried if this one is not running. The cast by as
                // yields a null swApp, rather than an exception, when the object is not SldWorks.
                swApp = Marshal.GetActiveObject("CADSUPER_Works.Application") as SldWorks;
            }
            catch
            {
                try
                {
                    swApp = Marshal.GetActiveObject("SldWorks.Application") as SldWorks;
                }
                catch
                {
                    // When neither ProgID resolves to a running object, the second exception is
                    // rethrown, so the constructor fails.
                    throw;
                }
            }
        }

        /// <summary>
        /// ファイルを開く
        /// </summary>
        public bool OpenDocument(IntPtr hwnd, string[] filepaths, App.CommandArgType cmdarg)
        {
            if (swApp == null) return false;

            try
            {
                var opendDocs = new List<ModelDoc2>();
                // The snapshot of open paths is taken once and then extended at the end of each
                // successful open, so later paths in the same call are checked against files
                // opened earlier in it.
                GetOpendDocuments(ref opendDocs);
                var opendFiles = opendDocs.Select(doc => doc.GetPathName()).ToList();
                foreach (var filepath in filepaths)
                {
                    if (string.IsNullOrEmpty(filepath)) { continue; }

                    dynamic dynSpecification = swApp.GetOpenDocSpec(filepath);
                    

                    IDocumentSpecification pSpec = dynSpecification;
                    
                    // Paths that SolidWorks returns no specification for are skipped silently.
                    if (pSpec == null) { continue; }

                    switch ((swDocumentTypes_e)pSpec.DocumentType)
                    {
                        case swDocumentTypes_e.swDocPART:
                        case swDocumentTypes_e.swDocDRAWING:
                        case swDocumentTypes_e.swDocASSEMBLY:

                            var filename = ObmeLix.Common.PathIO.GetFileName(filepath);

                            foreach (var opend in opendFiles)
                            {
                                // The identical path is not a conflict; OpenDoc7 simply reopens or
                                // activates it.
                                if (string.Compare(opend, filepath, StringComparison.OrdinalIgnoreCase) == 0) { continue; }

                                if (IsSameName(opend, filepath))
                                {
                                    // If the open document is the server location derived from the
                                    // new path, it is closed without asking. Any other same-named
                                    // document needs the user's consent.
                                    var item = new MutexItem(filepath, null);
                                    if (PathIO.Equal(opend, item.ServerPath))
                                    {
                                        swApp.QuitDoc(opend);
                                    }
                                    else
                                    {
                                        string mes = string.Empty;
                                        // The message prefix depends on the command; for any other
                                        // command it stays empty.
                                        mes = cmdarg == App.CommandArgType.eDownload ? "最新を取得した" : mes;
                                        mes = cmdarg == App.CommandArgType.eCheckout ? "チェックアウトした" : mes;
                                        mes = cmdarg == App.CommandArgType.eCheckin ? "チェックインした" : mes;

                                        var message = $"同じ名前のファイルを同時に表示できません。\n{mes}ファイルを表示しますか？\n\n現在表示中のファイル:\n{opend}\n\n{mes}ファイル:\n{filepath}";
                                        if (Native.MessageBox(hwnd, message, Utility.GetApplicationTitle(), MsgBox.MB_ICONQUESTION | MsgBox.MB_YESNO) == MsgBox.IDYES) swApp.QuitDoc(opend);
                                        else
                                        {
                                            // On "No" the specification is swapped for the
                                            // document already open, so the open below shows that
                                            // one instead of the new file.
                                            dynSpecification = swApp.GetOpenDocSpec(opend);
                                            pSpec = dynSpecification;
                                        }
                                    }

                                    // Only the first same-named document is handled.
                                    break;
                                }

                            }

                            pSpec.Silent = false;
                            var doc = swApp.OpenDoc7(pSpec);

                            // A failed open shows an error and moves on to the next path instead
                            // of aborting the whole batch.
                            if (doc == null) { ObmeLix.Common.Message.ShowError(hwnd, $"ファイルの表示に失敗しました。。\n{filepath}"); continue; }

                            GetOpendDocuments(ref opendDocs);
                            // When the requested path is not among the visible documents after
                            // opening, activation is attempted by file name alone.
                            if (!opendDocs.Any(open => string.Compare(open.GetPathName(), filepath, true) == 0))
                            {
                                int errorCode = 0;
                                swApp.ActivateDoc2(filename, true, ref errorCode);
                                // Only the rebuild warning is treated as a failure here; other
                                // activation codes fall through and the path is still recorded as
                                // open.
                                if (errorCode == (int)swActivateDocError_e.swDocNeedsRebuildWarning) { ObmeLix.Common.Message.ShowError(hwnd, $"ファイルの表示に失敗しました。。\n{filepath}"); continue; }
                            }

                            opendFiles.Add(filepath);
                            break;

                        default:
                            // Types other than part, drawing and assembly are passed to
                            // Utility.OpenApplication instead of SolidWorks.
                            Utility.OpenApplication(filepath);
                            break;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
                Message.ShowError(hwnd, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 参照先のファイル一覧を取得
        /// </summary>
        public bool CreateWhereUsedFilePathList(List<ModelDoc2>opendDocs, out List<KeyValuePair<string, string>> opendFiles)
        {
            // The list is created before the null check, so callers always receive a non-null out
            // value.
            opendFiles = new List<KeyValuePair<string, string>>();
            if (swApp == null) return false;

            try
            {
                foreach (var opend in opendDocs)
                {
                    var mdocPath = opend.GetPathName();
                    var refnames = new List<string>();
                    // A document whose dependencies cannot be read adds nothing but does not stop
                    // the rest.
                    if (GetDependencyFileDirs(opend, out refnames) == false) { continue; }

                    foreach (var refname in refnames)
                    {
                        // Each entry pairs a referenced file (Key) with the open document that
                        // uses it (Value). An identical pair, compared case-insensitively, is
                        // stored once, so a part used by two assemblies yields two entries.
                        if (!opendFiles.Any(data => string.Compare(data.Key, refname, true) == 0 && string.Compare(data.Value, mdocPath, true) == 0))
                        {
                            opendFiles.Add(new KeyValuePair<string, string>(refname, mdocPath));
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Swで表示中のドキュメントPathを返す
        /// </summary>
        public IEnumerable<string> OpendDocumentPaths
        {
            get
            {
                var opendDocs = new List<ModelDoc2>();
                // This is a lazy iterator, so each enumeration re-queries SolidWorks. When
                // enumeration fails it yields nothing.
                if (GetOpendDocuments(ref opendDocs) == false) yield break;

                foreach (var doc in opendDocs)
                {
                    yield return doc.GetPathName();
                }
            }
        }

        /// <summary>
        /// Swで開いているドキュメントを返す
        /// </summary>
        private bool GetOpendDocuments(ref List<ModelDoc2> documents)
        {
            if (swApp == null) return false;

            try
            {
                EnumDocuments2 docs = swApp.EnumDocuments2();
                if (docs == null)
                {
                    // When there is no enumerator the caller's list is left as it was passed in
                    // and true is returned.
                    return true;
                }

                ModelDoc2 doc = null;
                int fetched = -1;
                docs.Reset();
                var lst = new List<ModelDoc2>();
                do
                {
                    // Documents are fetched one at a time until Next returns null; hidden ones,
                    // such as those loaded only as references, are left out.
                    docs.Next(1, out doc, ref fetched);
                    if (doc != null)
                    {
                        if (doc.Visible == true)
                        {
                            lst.Add(doc);
                        }
                    }
                } while (doc != null);

                // The caller's list is replaced, not appended to.
                documents = lst;
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 参照ファイルを取得する（アセンブリのときは配下のファイルも取得する）
        /// </summary>
        private bool GetDependencyFileDirs(ModelDoc2 modeldoc, out List<string> filedirs)
        {
            filedirs = new List<string>();
            try
            {
                // The first argument asks for dependencies through all levels, so an assembly also
                // reports the files beneath its subassemblies.
                var v = modeldoc.GetDependencies2(true, false, false);
                if (v == null)
                {
                    return false;
                }

                var models = v as string[];
                if (models == null) return false;

                foreach (var model in models)
                {
                    // Entries for which PathIO.ExistsFile does not hold are dropped, leaving only
                    // existing files.
                    if (PathIO.ExistsFile(model))
                    {
                        filedirs.Add(model);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 渡された情報とサーバー・ローカルパスが同じかどうか
        /// </summary>
        private bool IsEqualMutexItemPath(string path, MutexItem item)
        {
            if (string.IsNullOrEmpty(path)) return false;

            // An item matches on either its local or its server path, case-insensitively; empty
            // fields never match.
            if (!string.IsNullOrEmpty(item.LocalPath))
            {
                if (string.Compare(path, item.LocalPath, StringComparison.OrdinalIgnoreCase) == 0) return true;
            }

            if (!string.IsNullOrEmpty(item.ServerPath))
            {
                if (string.Compare(path, item.ServerPath, StringComparison.OrdinalIgnoreCase) == 0) return true;
            }

            return false;
        }
 
        /// <summary>
        /// 渡されたパスのファイル名が同じかどうか
        /// </summary>
        private bool IsSameName(string path1, string path2)
        {
            var filename1 = ObmeLix.Common.PathIO.GetFileName(path1);
            var filename2 = ObmeLix.Common.PathIO.GetFileName(path2);

            if (string.IsNullOrEmpty(filename1) || string.IsNullOrEmpty(filename2)) return false;
            // Only the file names are compared, so C:\a\X.sldprt and D:\b\x.SLDPRT count as the
            // same name.
            if (string.Compare(filename1, filename2, StringComparison.OrdinalIgnoreCase) == 0) return true;

            return false;
        }

        /// <summary>
        /// 指定したドキュメント一覧を閉じる
        /// </summary>
        public bool CloseDocument(MutexItem[] items, ref List<string> reOpendirs, App.CommandArgType cmdtype = App.CommandArgType.eNone)
        {
            if (swApp == null) return false;

            var closeFiles = new List<string>();

            try
            {
                var opendDocs = new List<ModelDoc2>();
                if (GetOpendDocuments(ref opendDocs) == false) return false;

                if (cmdtype != App.CommandArgType.eNone)
                {
                    // For a real command the item local paths are listed first, so they are
                    // reopened even if they were not open.
                    reOpendirs = items.Select(item => item.LocalPath).ToList();
                }

                if (opendDocs.Count == 0) return true;

                // The loop walks backwards because matched documents are removed from the list
                // inside it.
                for (var i = opendDocs.Count - 1; i >= 0; i--)
                {
                    var doc = opendDocs[i];
                    var opendPath = doc.GetPathName();

                    if (string.IsNullOrEmpty(opendPath)) continue;

                    var opendName = ObmeLix.Common.PathIO.GetFileName(opendPath);
                    if (string.IsNullOrEmpty(opendName)) continue;

                    foreach (var item in items)
                    {
                        if (IsEqualMutexItemPath(opendPath, item))
                        {
                            closeFiles.Add(opendPath);
                            reOpendirs.Add(opendPath);
                            // Removed documents are directly closed; those that remain are checked
                            // below for references to the items.
                            opendDocs.Remove(doc);
                        }
                    }
                }

                if (opendDocs.Count > 0)
                {
                    List<KeyValuePair<string, string>> deps;
                    if (CreateWhereUsedFilePathList(opendDocs, out deps) == false)
                    {
                        swApp.SendMsgToUser("SolidWorksの参照関係の取得に失敗しました。");
                        return false;
                    }

                    foreach (var item in items)
                    {
                        foreach (var dep in deps)
                        {
                            // A remaining document that uses any item, by local or server path, is
                            // closed as well, since it would otherwise keep the file loaded.
                            if (string.Compare(dep.Key, item.LocalPath, true) == 0 || string.Compare(dep.Key, item.ServerPath, true) == 0)
                            {
                                if (!closeFiles.Contains(dep.Value, StringComparer.OrdinalIgnoreCase))
                                {
                                    closeFiles.Add(dep.Value);
                                    reOpendirs.Add(dep.Value);
                                }
                            }
                        }
                    }
                }

                foreach (var close in closeFiles)
                {
                    // Documents are closed by path only after the full set has been collected.
                    swApp.QuitDoc(close);
                }
                return true;
            }
            catch (Exception ex)
            {
                swApp.SendMsgToUser(ex.Message);
                return false;
            }
            finally
            {
                // This runs after success, failure or an early return. Each closed file that is
                // still locked is polled once a second for up to 30 seconds (30 × 1000 ms), so the
                // worst case is about 30 seconds per file.
                foreach (var closeFile in closeFiles)
                {
                    if (PathIO.IsFileLocked(closeFile, false))
                    {
                        for (int i = 0; i < 30; i++)
                        {
                            Utility.Sleep(1000);
                            if (!PathIO.IsFileLocked(closeFile, false))
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
