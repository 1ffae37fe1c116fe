/*
 * Backs the search index settings panel. It polls a separate indexer process every three seconds
 * over remoting, caches the status and counts it reads, and derives the status text, progress,
 * button title and button state from that cache for binding. The start/stop and rebuild commands
 * stop polling, kill the indexer, save settings and let Refresh restart it with a command. Cache
 * writes happen under a lock on the instance, because polling runs on timer threads. The remaining
 * properties read and write TLSetting.System directly, and the exclude list is written back from
 * the view's bound collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Remote;
using ObmeLix.Setting;

namespace ObmeLix.UI.Main.Setting
{
    public class IndexAddinViewModel : ViewModelBase
    {
        #region Propertyçiî{í èàóù

        /// <summary>
        /// null means the indexer is not reachable yet, so StatusText shows connecting or
        /// waiting-for-save and IsEnableButton is false. It starts as eStop, so the buttons are
        /// enabled before the first poll.
        /// </summary>
        private IndexStatus? status = IndexStatus.eStop;
        /// <summary>
        /// Total file count reported by the indexer; zero makes Progress 0 and ProgressText empty.
        /// </summary>
        private long totalcount = 0;
        private long indexedcount = 0;
        /// <summary>
        /// Whether the indexer has finished listing the search folders; until then a building
        /// status shows indeterminate progress and no percentage.
        /// </summary>
        private bool iscrawled = false;
        /// <summary>
        /// Whether settings were saved when the indexer was last found not running; read only while
        /// status is null. Starts true, so the first text is the connecting message.
        /// </summary>
        private bool issaved = true;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so Refresh runs off the UI
        /// thread and guards its state with lock(this).
        /// </summary>
        private Timer timer = new Timer();

        public IndexAddinViewModel()
        {
            this.timer.Elapsed += OnRefresh;
            // The interval is set here, but polling starts only when StartTimer is called.
            this.timer.Interval = 3000;

            this.View = null;
        }
        /// <summary>
        /// Set by the view when it loads; used to reload the management view and to ask MainWindow
        /// whether settings are saved.
        /// </summary>
        public IndexAddinView View
        {
            private get;
            set;
        }
        public bool IsEnableOwn
        {
            get
            {
                // Refresh returns at once while this is false, so the switch also turns polling on
                // and off.
                return TLSetting.System.OwnSearchEnable;
            }
            set
            {
                TLSetting.System.OwnSearchEnable = value;
                if (value)
                {
                    // Turning on reloads the search-folder settings and then the management view;
                    // a load failure shows the pending error with no owner window.
                    if (TLSetting.SearchDir.Load())
                    {
                        this.View?.ManagementView?.Load();
                    }
                    else
                    {
                        Error.Show(null);
                    }
                }
                else
                {
                    // Skipped while status is eStop. Otherwise the cache is reset before the
                    // indexer is killed, so the panel shows stopped with no progress.
                    if (this.status.GetValueOrDefault() != IndexStatus.eStop)
                    {
                        lock (this)
                        {
                            this.status = IndexStatus.eStop;
                            this.totalcount = this.indexedcount = 0;
                            this.iscrawled = false;

                            // Polling is paused while the indexer is killed, so a timer poll
                            // cannot refill the cache that was just reset.
                            this.StopTimer();

                            Utility.KillApplication(TLIndexData.FileTitle);
                            this.Refresh(IndexerCommand.eStopSearch);

                            // While the switch stays off, each poll after the restart returns
                            // without touching the cache.
                            this.StartTimer();
                        }
                    }
                }
                RaisePropertyChanged("IsEnableOwn");
            }
        }

        /// <summary>
        /// Stop followed by Start resets the interval, and the immediate Refresh updates the panel
        /// without a three-second wait. Errors are logged and stored in Error.Message rather than
        /// thrown.
        /// </summary>
        public void StartTimer()
        {
            try
            {
                this.timer.Stop();
                this.timer.Start();
                this.Refresh(IndexerCommand.eNone);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
            }
        }
        /// <summary>
        /// Besides stopping polling, this raises change notifications for every derived status
        /// property, so bindings show the cache as it stands.
        /// </summary>
        public void StopTimer()
        {
            try
            {
                this.timer.Stop();
                this.RaisePropertyChanged("StatusText");
                this.RaisePropertyChanged("IsIndeterminate");
                this.RaisePropertyChanged("Progress");
                this.RaisePropertyChanged("ProgressText");
                this.RaisePropertyChanged("StartStopTitle");
                this.RaisePropertyChanged("IsEnableButton");
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
                Error.Message = ex.Message;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and only polls; it never sends a command.
        /// </summary>
        private void OnRefresh(object sender, ElapsedEventArgs e)
        {
            this.Refresh(IndexerCommand.eNone);
        }
        /// <summary>
        /// Reads the indexer's state into the cache, or starts the indexer when none is running.
        /// cmd takes effect only in that start case; an indexer that is already reachable just has
        /// its status read.
        /// </summary>
        private void Refresh(IndexerCommand cmd)
        {
            if (this.IsEnableOwn)
            {
                lock (this)
                {
                    AppCtrl app = new AppCtrl(TLIndexData.Server);
                    try
                    {
                        // When IsCreated is false, the process list separates an indexer that is
                        // not running from one that runs but is not reachable.
                        if (app.IsCreated)
                        {
                            object proxy = app.RegisterChannel(typeof(TLIndexData));
                            // An empty proxy string leaves the cache unchanged for this poll. A
                            // proxy that is not a TLIndexData reads as stopped with zero counts.
                            if (!string.IsNullOrEmpty(proxy?.ToString()))
                            {
                                TLIndexData data = proxy as TLIndexData;
                                this.status = data?.Status ?? IndexStatus.eStop;
                                this.totalcount = data?.TotalCount ?? 0;
                                // Once the indexer reports eComplete, the indexed count is pinned to
                                // the total, so progress reads complete even if the reported count
                                // lags.
                                this.indexedcount = this.status != IndexStatus.eComplete ? data?.IndexedCount ?? 0 : this.totalcount;
                                this.iscrawled = data?.Crawled ?? false;
                            }
                        }
                        else if (Process.GetProcessesByName(TLIndexData.FileTitle).Length == 0)
                        {
                            // A null status means not connected. The indexer is started with cmd
                            // only when MainWindow reports saved settings; otherwise the panel
                            // shows the waiting-for-save text and the next poll checks again.
                            this.status = null;
                            this.issaved = MainWindow.IsSaved(this.View);
                            if (this.issaved)
                            {
                                Utility.StartIndexer(cmd, false);
                            }
                        }
                        else
                        {
                            // A running but unreachable indexer also clears the status, so the
                            // buttons stay disabled until it answers.
                            this.status = null;
                        }
                    }
                    catch (RemotingException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // Remoting errors are ignored and other errors are only logged; either way
                        // the cache keeps its earlier values.
                        Log.WriteLine(ex);
                    }
                    finally
                    {
                        // Notifications are raised even after a failed poll, and the channel is
                        // unregistered on every path.
                        this.RaisePropertyChanged("StatusText");
                        this.RaisePropertyChanged("IsIndeterminate");
                        this.RaisePropertyChanged("Progress");
                        this.RaisePropertyChanged("ProgressText");
                        this.RaisePropertyChanged("StartStopTitle");
                        this.RaisePropertyChanged("IsEnableButton");
                        app.UnregisterChannel();
                    }
                }
            }
        }

        /// <summary>
        /// eBuild adds a second line until the folder crawl finishes. Any other status not listed,
        /// including eStop, reads as stopped.
        /// </summary>
        public string StatusText
        {
            get
            {
                if (this.status.HasValue)
                {
                    string str;
                    switch (this.status.GetValueOrDefault())
                    {
                        case IndexStatus.eBuild:
                            str = "検索インデックスを作成中です。その処理中、検索結果は完全ではない可能性があります。";
                            if (!this.iscrawled)
                            {
                                str += Environment.NewLine;
                                str += "検索フォルダーのファイルリストを取得してします。";
                            }
                            return str;
                        case IndexStatus.eClear:
                            return "検索インデックスのデータベースをクリアしています。クリア中はデータベースがロックされます。";
                        case IndexStatus.eOptimize:
                            return "検索インデックスのデータベースを最適化しています。最適化中はデータベースがロックされます。";
                        case IndexStatus.eComplete:
                            return "検索インデックスの作成が完了しました。";
                    }
                    return "検索インデックスの作成は停止しています。";
                }
                else
                {
                    if (this.issaved)
                    {
                        // With no status, issaved chooses between the connecting text and the
                        // waiting-for-save text.
                        return "検索インデックスサービスに接続しています。";
                    }
                    else
                    {
                        return "設定の保存を待機しています。";
                    }
                }
            }
        }
        public string StartStopTitle
        {
            get
            {
                // The button offers stop only while building. Every other status, including null,
                // offers start, and StartStopCommand uses the same test to pick the command.
                if (this.status == IndexStatus.eBuild)
                {
                    return "停止";
                }
                else
                {
                    return "開始";
                }
            }
        }
        public bool IsEnableButton
        {
            get
            {
                // Clearing and optimizing lock the database, so the buttons are disabled then too;
                // both commands check this before acting.
                return (this.status.HasValue && this.status != IndexStatus.eClear && this.status != IndexStatus.eOptimize);
            }
        }

        public int Progress
        {
            get
            {
                // The percentage is rounded down. While building, the divisor is the larger count,
                // so the result never exceeds 100. Example: 1,500 of 6,000 gives floor(25.0) = 25;
                // 7,000 of 6,000 divides by 7,000 and gives 100.
                if (this.totalcount == 0)
                    return 0;
                else if (this.status == IndexStatus.eBuild)
                {
                    var divider = Math.Max(this.indexedcount, this.totalcount);
                    // Ç∏ÇÍÇÈÇ∆Ç¢ÇØÇ»ÇÕÇÁ
                    return Convert.ToInt32(Math.Floor(Convert.ToDouble(this.indexedcount) / Convert.ToDouble(divider) * 100));
                }
                else if (this.status == IndexStatus.eComplete)
                {
                    return 100;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The percentage prefix appears only after the crawl. Example: eBuild, crawled, 1,500 of
        /// 6,000 gives "25% (1,500 / 6,000)".
        /// </summary>
        public string ProgressText
        {
            get
            {
                if (this.totalcount == 0)
                    return string.Empty;
                else
                {
                    string front = string.Empty;
                    if (this.iscrawled)
                    {
                        front = string.Format("{0}% ", this.Progress);
                    }
                    // Before the crawl finishes, front is empty, so building shows only the
                    // counts, for example "(1,500 / 6,000)".
                    if (this.status == IndexStatus.eBuild)
                    {
                        return front + string.Format("({0:#,0} / {1:#,0})", this.indexedcount, this.totalcount);
                    }
                    else if (this.status == IndexStatus.eComplete)
                    {
                        // eComplete shows the larger count on both sides, for example "100% (6,000 /
                        // 6,000)".
                        var count = (decimal)Math.Max(this.indexedcount, this.totalcount);
                        return front + string.Format("({0:#,0} / {1:#,0})", count, count);
                    }
                    else
                    {
                        // Statuses other than building and complete show no text, even when a
                        // total is known.
                        return string.Empty;
                    }
                }
            }
        }
        public bool IsIndeterminate
        {
            get
            {
                // Progress is indeterminate only while building before the folder crawl ends,
                // which matches the second status line.
                if (this.status == IndexStatus.eBuild)
                {
                    return !this.iscrawled;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Stops a running build or starts indexing. Under the lock it stops polling, kills the
        /// indexer, saves settings, then calls Refresh with stop or start, chosen from the last
        /// polled status. Because the indexer was just killed, Refresh normally finds no process
        /// and starts it with that command.
        /// </summary>
        public ICommand StartStopCommand
        {
            get
            {
                return CreateCommand(
                    o =>
                    {
                        try
                        {
                            // The parameter must be an element inside a window; without one the
                            // command returns at once.
                            var window = Window.GetWindow(o as DependencyObject);

                            if (window == null)
                                return;

                            if (!this.IsEnableOwn)
                            {
                                Message.ShowError(window, "検索インデックスをONにしてください");
                                return;
                            }
                            else if (!IsEnableButton)
                            {
                                return;
                            }

                            Utility.SetCursor(window, Cursors.Wait);
                            lock (this)
                            {
                                this.StopTimer();
                                Utility.KillApplication(TLIndexData.FileTitle);
                                // A failed save shows the pending error, but the restart still
                                // goes ahead.
                                if (!MainWindow.SaveSetting(window, false))
                                {
                                    Error.Show(window);
                                }
                                this.Refresh(this.status == IndexStatus.eBuild ? IndexerCommand.eStopSearch : IndexerCommand.eStartSearch);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(e.ToString());
                            Message.ShowError(e.Message);
                        }
                        finally
                        {
                            // The finally block runs on every path, including the early returns,
                            // so polling always resumes.
                            this.StartTimer();
                            Utility.SetCursor(o as DependencyObject, null);
                        }
                    },
                    o =>
                    {
                        return true;
                    }
                );
            }
        }

        /// <summary>
        /// Rebuild kills both the indexer and the search process, deletes the database file, saves
        /// settings, and starts the indexer with a start command so that it builds a new database.
        /// </summary>
        public ICommand RebuildCommand
        {
            get
            {
                return CreateCommand(
                    o =>
                    {
                        var window = Utility.GetWindow(o as DependencyObject);

                        if (window == null)
                            return;

                        // These checks come before the try block, so a disabled button or a
                        // declined question returns without touching the timer.
                        if (!IsEnableButton)
                            return;

                        if (!Message.ShowQuestion(window, "検索インデックスの再作成には時間がかかる場合があります。\nまた、再作成が完了するまでは、検索結果が不完全なまま表示される可能性があります。\n再構築を実行しますか？", true))
                            return;

                        try
                        {
                            Utility.SetCursor(window, Cursors.Wait);
                            lock (this) {
                                this.StopTimer();
                                Utility.KillApplication(TLIndexData.FileTitle);
                                Utility.KillApplication(TLSearchData.FileTitle);
                                // If the delete fails, the return still goes through finally, so
                                // polling resumes with no start command. A later poll that finds
                                // no indexer starts it with eNone if settings are saved.
                                if (!PathIO.DeleteFile(TLSetting.System.IndexDatabasePath, true))
                                {
                                    Message.ShowError(window, string.Format("{0} の削除に失敗しました。", TLSetting.System.IndexDatabasePath));
                                    return;
                                }
                                if (!MainWindow.SaveSetting(window, false))
                                {
                                    Error.Show(window);
                                }
                                this.Refresh(IndexerCommand.eStartSearch);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteLine(e.ToString());
                            Message.ShowError(e.Message);
                        }
                        finally
                        {
                            this.StartTimer();
                            Utility.SetCursor(window, null);
                        }
                    },
                    o =>
                    {
                        return true;
                    }
                );
            }
        }
        #endregion
        #region ê›íË

        /// <summary>
        /// This and the following settings properties read and write their TLSetting.System field
        /// directly and raise their own change notification.
        /// </summary>
        public bool IsWatchModified
        {
            get
            {
                return TLSetting.System.IndexWatchModified;
            }
            set
            {
                TLSetting.System.IndexWatchModified = value;
                this.RaisePropertyChanged("IsWatchModified");
            }
        }

        /// <summary>
        /// The value is stored as given; no range is enforced here.
        /// </summary>
        public int InternalBufferSize
        {
            get
            {
                return TLSetting.System.IndexInternalBufferSize;
            }
            set
            {
                TLSetting.System.IndexInternalBufferSize = value;
                this.RaisePropertyChanged("InternalBufferSize");
            }
        }

        public bool IsRoutineBuild
        {
            get
            {
                return TLSetting.System.IndexRoutineBuild;
            }
            set
            {
                TLSetting.System.IndexRoutineBuild = value;
                this.RaisePropertyChanged("IsRoutineBuild");
            }
        }

        public int IntervalMinute
        {
            get
            {
                return TLSetting.System.IndexRoutineBuildIntervalMinute;
            }
            set
            {
                // As with the other numeric settings, this is neither validated nor clamped here.
                TLSetting.System.IndexRoutineBuildIntervalMinute = value;
                this.RaisePropertyChanged("IntervalMinute");
            }
        }

        public bool IsOutputLog
        {
            get
            {
                return TLSetting.System.IndexOutputLog;
            }
            set
            {
                TLSetting.System.IndexOutputLog = value;
                this.RaisePropertyChanged("IsOutputLog");
            }
        }

        public bool IsShowExplorer
        {
            get
            {
                return TLSetting.System.IndexShowExplorer;
            }
            set
            {
                TLSetting.System.IndexShowExplorer = value;
                this.RaisePropertyChanged("IsShowExplorer");
            }
        }

        public int ThumbnailLimitCount
        {
            get
            {
                return TLSetting.System.IndexThumbnailCount;
            }
            set
            {
                TLSetting.System.IndexThumbnailCount = value;
                this.RaisePropertyChanged("ThumbnailLimitCount");
            }
        }

        public int SearchLimitCount
        {
            get
            {
                return TLSetting.System.IndexSearchCount;
            }
            set
            {
                TLSetting.System.IndexSearchCount = value;
                this.RaisePropertyChanged("SearchLimitCount");
            }
        }


        public string DatabasePath
        {
            get
            {
                return TLSetting.System.IndexDatabasePath;
            }
            set
            {
                // A new path is kept only when it differs from the current one ignoring case, is
                // not empty, and its parent folder is not read-only. Otherwise the old value
                // stays, and the notification makes the bound control show it again.
                if (
                    string.Compare(TLSetting.System.IndexDatabasePath, value, true) != 0 &&
                    !string.IsNullOrEmpty(value) && 
                    !PathIO.IsReadonlyFolder(PathIO.GetParentPath(value)))
                {
                    TLSetting.System.IndexDatabasePath = value;
                }
                this.RaisePropertyChanged("DatabasePath");
            }
        }

        /// <summary>
        /// Holds the text entered for a new exclude pattern; AddExcludePatternCommand clears it
        /// after a successful save.
        /// </summary>
        public string ExcludePattern
        {
            get;
            set;
        }

        /// <summary>
        /// Replaces the whole IndexExcludeList with the patterns in the view's collection, in list
        /// order. Returns false for a null view. If ItemsSource is not the expected collection, the
        /// resulting error is logged, shown and reported as false.
        /// </summary>
        public bool SaveExcludeList(IndexAddinView view)
        {
            try
            {
                var items = (view?.ExcludeItems.ItemsSource) as ObservableCollection<FilePatternListItem>;
                if (view == null)
                    return false;
                else
                {
                    TLSetting.System.IndexExcludeList = new List<string>(items.Select(item => item.FilePattern));
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(e.ToString());
                Message.ShowError(e.Message);
            }
            return false;
        }

        /// <summary>
        /// Rejects an empty pattern, and one already listed when compared ignoring case: "*.TMP" is
        /// refused when "*.tmp" is listed. Otherwise the pattern is added to the bound collection
        /// and the list is saved.
        /// </summary>
        public ICommand AddExcludePatternCommand
        {
            get
            {
                return CreateCommand(
                    o =>
                    {
                        var view = o as IndexAddinView;
                        if (view == null)
                            return;

                        if (string.IsNullOrEmpty(this.ExcludePattern))
                        {
                            Message.ShowWarning(view, "空文字は登録できません。");
                        }
                        else
                        {
                            var items = (view.ExcludeItems.ItemsSource) as ObservableCollection<FilePatternListItem>;
                            if (items.Any(data => string.Compare(data.FilePattern, this.ExcludePattern, true) == 0))
                            {
                                Message.ShowWarning(view, "既に登録されたファイルパターンです。");
                            }
                            else
                            {
                                // The entry is added before saving, so it stays in the list even
                                // if saving fails.
                                items.Add(new ExcludeIndexPatternItem(this.ExcludePattern));
                                if (this.SaveExcludeList(view))
                                {
                                    // The input is cleared only after a successful save, so on
                                    // failure the typed pattern remains for another try.
                                    this.ExcludePattern = string.Empty;
                                    this.RaisePropertyChanged("ExcludePattern");
                                }
                            }
                        }
                    },
                    o =>
                    {
                        return true;
                    }
                );
            }
        }
        #endregion
    }
}
