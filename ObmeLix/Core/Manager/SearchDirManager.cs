/*
 * Maintains the include and exclude folder lists of the built-in search index, stored in the
 * Database.Search tables, and builds that index in a background worker. The worker walks each
 * include folder recursively and inserts every file that is not excluded. Progress and state are
 * reported through IndexData. A successful build can schedule the next one after a configured
 * interval. CheckConflict compares the include folders with Windows Search scopes and, with the
 * user's consent, removes the overlapping Windows Search folders. SearchEventManager applies
 * file-system change events to the same index between builds.
 */
namespace ObmeLix.Core.Manager
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using ObmeLix.Common;
    using ObmeLix.Core.Database;
    using ObmeLix.Search.Common;
    using ObmeLix.Setting;

    public class SearchDirManager : FileDirManager
    {
        #region property
        /// <summary>
        /// This worker runs only the full index build, and a single instance is reused for every
        /// StartBuild.
        /// </summary>
        private BackgroundWorker bgworker = new BackgroundWorker();
        public Remote.TLIndexData IndexData = new Remote.TLIndexData();
        #endregion

        #region constructor
        /// <summary>
        /// eventwork decides whether a SearchEventManager is created to keep the index current from
        /// change events.
        /// </summary>
        public SearchDirManager(bool eventwork)
        {
            if (eventwork)
            {
                this.eventmgr = new SearchEventManager(this);
            }

            this.bgworker.DoWork += new DoWorkEventHandler(this.BackgroundWorker_DoWork);
            this.bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.BackgroundWorker_RunWorkerCompleted);
            this.bgworker.WorkerSupportsCancellation = true;
        }
        #endregion

        #region public method

        public override string ToString()
        {
            // Gives the include entries as key plus value joined by commas, then "-", then the
            // exclude entries in the same form.
            return this.inclist.JoinString(",", item => item.Key + item.Value) + "-" +
                this.exclist.JoinString(",", item => item.Key + item.Value);
        }

        public override bool Load()
        {
            try
            {
                bool ret = true;
                using (var db = new Database.Search())
                {
                    if (!db.CreateTable()) return false;
                    // Both lists are read even if the first read fails, because ret is combined
                    // only after the second call. The result is false if either read failed.
                    ret = db.GetManageFolders(ManageType.eInclude, out this.inclist);
                    ret = db.GetManageFolders(ManageType.eExclude, out this.exclist) && ret;
                }
                return ret;
            }
            catch (System.Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Unlike Load, this method does not catch exceptions from the database, so they reach the
        /// caller.
        /// </summary>
        public override bool Save()
        {
            using (var db = new Database.Search())
            {
                if (!db.CreateTable()) return false;
                if (!db.SetManageFolders(this.Includes, this.Excludes))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when the Explorer index setting is off, or when every conflicting folder
        /// has been released. It returns false when the user declines, or when a removal fails with
        /// an error.
        /// </summary>
        public bool CheckConflict()
        {
            try
            {
                if (TLSetting.System.IndexShowExplorer)
                {
                    WindowsIndexData wsdata = new WindowsIndexData();
                    IEnumerable<string> wsinclist = wsdata.GetLocalFolders(true);
                    IEnumerable<string> wsexclist = wsdata.GetLocalFolders(false);

                    foreach (var item in this.inclist)
                    {
                        string altscope = item?.Key;
                        if (string.IsNullOrEmpty(altscope))
                        {
                            continue;
                        }

                        // Folders that do not overlap Windows Search are skipped without asking.
                        if (!CheckConflict(altscope, wsinclist, wsexclist, out var conflicts))
                        {
                            continue;
                        }

                        // Windows Search対象から除外するか問い合わせ
                        string msg = string.Format(
                            "{0} の{1}が、Windows Search の登録フォルダーと競合しています。{2}" +
                            "Windows Search の登録フォルダーを解除してもよろしいですか？",
                            altscope,
                            conflicts.Count() > 0 ? "サブフォルダー" : "フォルダー",
                            "\n");

                        if (!Message.ShowQuestion(msg, true))
                        {
                            Error.Message = string.Format("{0} フォルダーは、Windows Search と競合している為、正常に検索できない可能性があります。", altscope);
                            return false;
                        }

                        // Windows Search対象から除外
                        if (!wsdata.RemoveLocalFolders(altscope) && Error.HasError)
                        {
                            return false;
                        }

                        foreach (var conflict in conflicts)
                        {
                            if (string.IsNullOrEmpty(conflict))
                            {
                                continue;
                            }
                            if (!wsdata.RemoveLocalFolders(conflict) && Error.HasError)
                            {
                                return false;
                            }
                        }

                        // The Windows Search lists are read again so the next check sees the state
                        // after removal.
                        wsinclist = wsdata.GetLocalFolders(true);
                        wsexclist = wsdata.GetLocalFolders(false);

                        // If the folder still conflicts after the removals, the operation stops
                        // with an error message.
                        if (CheckConflict(altscope, wsinclist, wsexclist, out conflicts))
                        {
                            Error.Message = "Windows Searchのインデックスを作成するフォルダから削除できませんでした。";
                            return false;
                        }
                    }
                }
                return true;
           }
            catch (System.Exception ex)
            {
                Log.WriteLine(ex);
                Error.Exception = ex;
                return false;
            }
        }

        public override bool Watch(int InternalBufferSize)
        {
            // The folder watch starts only when both the built-in search and change watching are
            // enabled. Otherwise the method reports success without watching.
            if (TLSetting.System.OwnSearchEnable)
            {
                if (TLSetting.System.IndexWatchModified)
                {
                    return base.Watch(InternalBufferSize);
                }
            }
            return true;
        }

        public bool StartBuild()
        {
            try
            {
                if (TLSetting.System.OwnSearchEnable)
                {
                    // The folder lists are reloaded only when the index has nothing remaining, and
                    // a failed load stops the start.
                    if (!this.SearchManagerIndex.HasRemain)
                    {
                        if (!this.Load()) return false;
                    }

                    // Any running build is stopped and awaited first, because RunWorkerAsync
                    // throws while the worker is still busy.
                    this.StopBuild();

                    this.IndexData.Status = IndexStatus.eStop;
                    this.bgworker.RunWorkerAsync();
                    return true;
                }
                // With the built-in search disabled, no build starts and the result is false.
                return false;
            }
            catch(System.Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return false;
            }
        }

        public bool StopBuild()
        {
            try
            {
                // Cancellation is only requested here. The loop then polls once a second until the
                // worker is no longer busy.
                this.bgworker.CancelAsync();
                while (this.bgworker.IsBusy)
                {
                    Utility.Sleep(1000);
                }
                return true;
            }
            catch(System.Exception ex)
            {
                Log.WriteLine(ex.ToString());
                return false;
            }
        }
        #endregion

        #region private method
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker bw = sender as BackgroundWorker;
                if (bw == null) return;

                // Result starts as false, so a build that throws is not treated as complete.
                e.Result = e.Cancel = false;

                var paths = this.Includes.Select((pair) => pair.Key);

                // バックグラウンド開始
                this.IndexData.Status = IndexStatus.eBuild;
                // TotalCount is not known ahead of time. It grows folder by folder as the walk
                // proceeds, while IndexedCount follows behind it.
                this.IndexData.TotalCount = this.IndexData.IndexedCount = 0;
                this.IndexData.Crawled = false;

                this.SearchManagerIndex.LoadCache();
                foreach (var folderpath in paths)
                {
                    // A cancel raised inside CreateFileIndex is noticed here at the next folder.
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    this.CreateFileIndex(bw, e, folderpath);
                }

                // 全フォルダーを巡回済み
                this.IndexData.Crawled = !e.Cancel;
                e.Result = true;
            }
            catch (System.Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// 全ファイルのインデックスを作成します。
        /// </summary>
        private void CreateFileIndex(BackgroundWorker bw, DoWorkEventArgs e, string folderpath)
        {
            // An empty path is skipped, which also covers include keys that are empty.
            if (string.IsNullOrEmpty(folderpath)) return;

            if (bw.CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            // ファイルの取得
            var files = PathIOEx.GetFiles(folderpath, (path) => TLSetting.IsExcludeForIndex(path), false);
            if (files != null)
            {
                // Only files that pass HasExclude are counted, so TotalCount should match the
                // number of files inserted below.
                this.IndexData.TotalCount += files.Count(filepath => !this.HasExclude(PathIO.GetFullPath(filepath)));

                // ファイルに対して、対象パスの設定判定とインデックスの作成
                foreach (var filepath in files)
                {
                    try
                    {
                        // キャンセル確認
                        if (bw.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }

                        var fullpath = PathIO.GetFullPath(filepath);
                        if (this.HasExclude(fullpath)) continue;

                        // インデックス登録
                        this.SearchManagerIndex.Insert(fullpath);
                        this.IndexData.IndexedCount++;
                    }
                    catch (System.Exception ex)
                    {
                        // A failure on one file is logged and the walk moves on to the next file.
                        Log.WriteLine(ex.ToString());
                    }
                }
            }

            // フォルダの取得
            var folders = PathIOEx.GetFolders(folderpath, (path) => TLSetting.IsExcludeForIndex(path), false);
            if (folders != null)
            {
                // フォルダに対して、再起を呼ぶ
                foreach (var path in folders)
                {
                    // キャンセル確認
                    if (bw.CancellationPending)
                    {
                        e.Cancel = true;
                        // After a cancel, the remaining subfolders are skipped and the cancel flag
                        // propagates up through the callers.
                        break;
                    }

                    CreateFileIndex(bw, e, path);
                }
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // バックグラウンド終了
            if ((e.Error == null) && (e.Cancelled == false) && (e.Result is bool) && ((bool)e.Result == true))
            {
                this.IndexData.Status = IndexStatus.eComplete;
                this.DelayRestartBuild();
            }
            else
            {
                this.IndexData.Status = IndexStatus.eStop;
            }
        }

        /// <summary>
        /// async void, so callers do not wait. The wait runs on the thread pool and then calls
        /// StartBuild. For example, an interval of 30 minutes gives 30 × 60 × 1000 = 1,800,000 ms.
        /// </summary>
        private async void DelayRestartBuild()
        {
            // Without routine builds enabled, nothing is scheduled.
            if (TLSetting.System.IndexRoutineBuild)
            {
                await Task.Run(() =>
                {
                    Utility.Sleep(TLSetting.System.IndexRoutineBuildIntervalMinute * 60 * 1000);
                });

                this.StartBuild();
            }
        }

        /// <summary>
        /// If some Windows Search include scope contains dirpath, there is a conflict unless a
        /// Windows Search exclude scope also contains it, and conflicts stays empty. Otherwise,
        /// conflicts lists the Windows Search include scopes that lie inside dirpath, and any such
        /// scope is a conflict.
        /// </summary>
        private bool CheckConflict(string dirpath, IEnumerable<string> wsinclist, IEnumerable<string> wsexclist, out IEnumerable<string> conflicts)
        {
            // このフォルダ、サブフォルダーとOS標準インデックスの追加・除外と競合するか
            conflicts = new string[0];

            if (wsinclist.Any((wsscope) => PathIO.IsSubFolder(wsscope, dirpath)))
            {
                return !wsexclist.Any((wsscope) => PathIO.IsSubFolder(wsscope, dirpath));
            }
            else
            {
                // Where is lazy, so conflicts is evaluated again each time it is enumerated.
                conflicts = wsinclist.Where((wsscope) => PathIO.IsSubFolder(dirpath, wsscope));
                return conflicts.Count() > 0;
            }
        }
        #endregion
    }

    /// <summary>
    /// Applies queued file-system events to the search index, following the same exclusion rules as
    /// a full build.
    /// </summary>
    public class SearchEventManager : FileEventManager
    {
        public SearchEventManager(FileDirManager dirmgr) : base(dirmgr)
        { }

        /// <summary>
        /// ビルドと同じく、登録フォルダーより下のフォルダー名とファイル名で除外されるファイルは索引しない
        /// </summary>
        private void Update(string path, bool force)
        {
            // Walks from path up through its parents while each one lies strictly below some
            // include folder. The include folder itself is not tested. For example, with include
            // C:\Data, the path C:\Data\tmp\a.txt tests a.txt and then C:\Data\tmp. A path outside
            // every include folder is tested at no level and is updated directly.
            for (var item = path; this.dirmgr.Includes.Any(pair => PathIO.IsSubFolder(pair.Key, item) && !PathIO.Equal(pair.Key, item)); item = PathIO.GetParentPath(item))
            {
                if (TLSetting.IsExcludeForIndex(item)) return;
            }
            this.SearchManagerIndex.Update(path, force);
        }

        protected override void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The loop runs for the life of the worker. An exception is logged, and processing
            // resumes on the next pass.
            while (true)
            {
                try
                {
                    {
                        FileSystemEventArgs args;
                        while (this.events.TryDequeue(out args))
                        {
                            // 作成
                            if (args.ChangeType.HasFlag(WatcherChangeTypes.Created))
                            {
                                this.Update(args.FullPath, true);
                            }
                            // 削除
                            if (args.ChangeType.HasFlag(WatcherChangeTypes.Deleted))
                            {
                                this.SearchManagerIndex.Delete(args.FullPath);
                            }
                            // 名称の変更
                            else if (args.ChangeType.HasFlag(WatcherChangeTypes.Renamed))
                            {
                                RenamedEventArgs rename = args as RenamedEventArgs;

                                // 旧名の削除
                                this.SearchManagerIndex.Delete(rename?.OldFullPath);

                                // 新名でのインデックスを作成
                                this.Update(args.FullPath, true);
                            }
                            // ファイル更新
                            else if (args.ChangeType.HasFlag(WatcherChangeTypes.Changed))
                            {
                                // A plain change updates without force, unlike a create or rename.
                                this.Update(args.FullPath, false);
                            }
                        }
                    }

                    // 待機
                    if (this.events.Count == 0)
                    {
                        Utility.Sleep(1000);
                    }
                }
                catch (System.Exception ex)
                {
                    Log.WriteLine(ex);
                }
            }
        }
    }

}
