/*
 * Runs a command over a list of items on a BackgroundWorker inside an abstract WPF window; derived
 * windows supply the work, the log box, the cancel button and the list view. Every step reads a
 * BaseCommandViewModel from DataContext and does nothing without one. Window_Loaded loads settings
 * and the model, then may call Execute at once. Progress reports update the model and log, and
 * completion either closes the window or unlocks it. Closing while the worker is busy asks the
 * user, and on agreement cancels and waits for the worker. Column header clicks sort the list with
 * an arrow adorner and a custom comparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Windows.Data;
using ObmeLix.Common;
using ObmeLix.Setting;
using ObmeLix.Core.Manager;
using System.Windows.Media;

namespace ObmeLix.UI.Mutex
{
    public abstract class BaseCommandWindow : Window
    {
        /// <summary>
        /// Win32 SetWindowPos insert-after values and flags; NOSIZE together with NOMOVE makes
        /// SetWindowPos change only the Z-order of the parent window.
        /// </summary>
        private const int HWND_TOPMOST = -1;
        private const int HWND_NOTOPMOST = -2;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;

        // 定義系
        protected MutexManager mutexmgr = null;
        /// <summary>
        /// Native handle from the path-based constructor; it stays zero for owned windows, and then
        /// both Window_Closed and ParentWindowPost skip their native calls.
        /// </summary>
        protected IntPtr parentwnd = IntPtr.Zero;
        /// <summary>
        /// One worker per window, shared by Execute, Window_Closing and the completion handler;
        /// Initialize wires its handlers.
        /// </summary>
        protected BackgroundWorker bgworker = new BackgroundWorker();
        protected abstract TextBox LogText { get; }
        protected abstract Button CancelButton { get; }
        protected abstract ListView MutexListView { get; }
        /// <summary>
        /// Runs on the worker thread with DataContext as e.Argument. It must set e.Result to a
        /// bool, because RunWorkerCompleted casts it when no error occurred. Progress conventions:
        /// a null UserState sets item progress, a string sets total progress and appends a log
        /// line, and a SolidColorBrush recolours the bar and resets both progress values.
        /// </summary>
        protected abstract void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e);

        // 列見出し部分：ソートインジケータ
        protected GridViewColumnHeader listViewSortCol = null;
        /// <summary>
        /// Header sorted last and its arrow; both are null when no column sort is active, and the
        /// adorner is always set together with the header.
        /// </summary>
        protected SortAdorner listViewSortAdorner = null;

        /// <summary>
        /// The parameterless path does not call Initialize, so the worker handlers are wired only
        /// by the two other constructors.
        /// </summary>
        public BaseCommandWindow()
        {
            mutexmgr = new MutexManager(this);
            this.AfterOpen = false;
            this.AutoExec = false;
            this.IsForceCommand = false;
        }
        /// <summary>
        /// No WPF owner exists here, so the window centres on screen and shows in the taskbar; the
        /// handle is kept for the Z-order change and the refresh on close.
        /// </summary>
        protected BaseCommandWindow(IntPtr hwnd, string[] paths)
            : this()
        {
            parentwnd = hwnd;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Initialize();
            this.ShowInTaskbar = true;
        }
        /// <summary>
        /// Owned by a WPF window, so it stays off the taskbar and follows its owner.
        /// </summary>
        protected BaseCommandWindow(Window parent,MutexItem[] items)
            : this()
        {
            this.Owner = parent;
            Initialize();

            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Write-only setters that forward to mutexmgr; the window keeps no copy.
        /// </summary>
        public Action<MutexItem> PreFileTransferEvent { set { mutexmgr.PreFileTransferEvent = value; } }
        public Action<MutexItem> PostFileTransferEvent { set { mutexmgr.PostFileTransferEvent = value; } }

        public IEnumerable<string> ProcessFiles { get { return mutexmgr?.ProcessFiles; } }

        /// <summary>
        /// ユーザの操作を強制的にコマンドに行わせるか
        /// </summary>
        public bool IsForceCommand { get; protected set; }
        /// <summary>
        /// Create前に諸表示してCreate前にクローズするか
        /// </summary>
        public bool AfterOpen { get; set; }
        /// <summary>
        /// 自動で操作を実行するか。コマンドウィンドウが自動でクローズその他も実行される。
        /// </summary>
        public bool AutoExec { get; set; }

        /// <summary>
        /// Each call adds another set of handlers, so each constructor calls it exactly once.
        /// </summary>
        void Initialize()
        {
            bgworker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            bgworker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged);
            bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
            bgworker.WorkerReportsProgress = true;
            bgworker.WorkerSupportsCancellation = true;
        }

        #region Events

        /// <summary>
        /// Settings load failure only shows an error and continues, while a failed model load
        /// closes the window.
        /// </summary>
        protected virtual void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                BaseCommandViewModel model = this.DataContext as BaseCommandViewModel;
                if (model == null)
                    return;

                if (!TLSetting.Load())
                {
                    ObmeLix.Common.Error.Show(this);
                }

                if (!model.Load())
                {
                    Close();
                    return;
                }

                // With AfterOpen, if no listed item passes Exists(true), there is nothing to run,
                // so the window closes without executing.
                if (AfterOpen && !model.ViewCollection.Any(item => item.Item.Exists(true)))
                {
                    Close();
                }
                else
                {
                    // Raises the window to the front, then clears Topmost about 500 ms later
                    // through the Dispatcher so it does not stay above other windows; the delay
                    // runs off the UI thread.
                    this.Topmost = true;
                    this.Activate();
                    Task.Run(async () =>
                    {
                        await Task.Delay(500);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.Topmost = false;
                        });
                    });

                    if (AutoExec || AfterOpen)
                    {
                        Execute();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the window stays open in whatever state it reached.
                Log.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// The prompt appears only while work runs and no success close is in progress; the
        /// completion handler sets DialogResult to true before closing, which skips it.
        /// </summary>
        protected void Window_Closing(object sender, CancelEventArgs e)
        {
            if (bgworker.IsBusy && DialogResult != true)
            {
                bool exitStatus = Message.ShowQuestion(this, "処理を中断しますか？", true);
                // Checked again because the worker may finish while the question box is open, and
                // then no cancel is needed.
                if (bgworker.IsBusy && DialogResult != true)
                {
                    if (exitStatus)
                    {
                        // Both cancel routes are disabled first so the user cannot request
                        // cancellation twice while waiting.
                        CancelButton.IsEnabled = false;
                        Utility.SetEnableCloseButton(this, false);
                        bgworker.CancelAsync();
                        // Pumps UI events until the worker stops, so ProgressChanged and
                        // RunWorkerCompleted can still run during the wait.
                        Utility.WaitEvents(() => bgworker.IsBusy, -1);
                        ParentWindowPost();
                    }
                    else
                    {
                        // Answering no keeps the window open and the work running.
                        e.Cancel = true;
                    }
                }
            }
            // Runs on every path, including a cancelled close.
            Utility.SetCursor(this, null);
        }

        protected void Window_Closed(object sender, EventArgs e)
        {
            // Window_Closed later sets the same parent back to not-topmost, so after a cancelled
            // run the parent is topmost only until this window closes.
            if (parentwnd != IntPtr.Zero)
            {
                //親ウィンドウをアクティブするために最前面ウインドウではない設定にする
                Native.SetWindowPos(Native.GetParent(parentwnd), HWND_NOTOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
                //右ペインの再表示と背後の親ウィンドウのリロード
                ObmeLix.Search.Common.Navigate.RefreshExplorer(parentwnd);
            }
            if (AfterOpen)
            {
                BaseCommandViewModel model = this.DataContext as BaseCommandViewModel;
                if (model != null)
                {
                    // With AfterOpen the model's Open step runs only after the window has closed.
                    model.Open();
                }
            }
        }
        private void ParentWindowPost()
        {
            if (parentwnd != IntPtr.Zero)
            {
                //親ウィンドウをアクティブするために最前面ウインドウに設定する
                Native.SetWindowPos(Native.GetParent(parentwnd), HWND_TOPMOST, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE);
            }
        }
        protected void Execute()
        {
            BaseCommandViewModel model = this.DataContext as BaseCommandViewModel;
            if (model == null)
                return;

            // Locks the UI and the comment box for the run and resets Error before the worker
            // starts; RunWorkerCompleted undoes the lock on failure.
            model.IsIdle = false;
            model.IsEnabledCommentBox = model.IsIdle;
            model.TotalProgress = 0;
            Error.Init();
            bgworker.RunWorkerAsync(this.DataContext);
        }
        protected void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // After cancellation is requested, late reports no longer touch the model or log.
                if (bgworker.CancellationPending)
                    return;

                BaseCommandViewModel model = this.DataContext as BaseCommandViewModel;
                if (model == null)
                    return;

                if (e.UserState == null)
                {
                    model.ItemProgress = e.ProgressPercentage;
                }
                else if (e.UserState is string)
                {
                    // Example: ReportProgress(40, "a.txt") sets total progress to 40 and appends
                    // "a.txt"; an empty string only moves the bar.
                    model.TotalProgress = e.ProgressPercentage;
                    string log = e.UserState as string;
                    if (!string.IsNullOrEmpty(log))
                    {
                        LogText.AppendText(log + Environment.NewLine);
                        LogText.ScrollToEnd();
                    }
                }
                else if (e.UserState is SolidColorBrush)
                {
                    // A brush marks a state change: the bar takes the colour and both progress
                    // values return to zero.
                    model.ProgressColor = e.UserState as SolidColorBrush;
                    model.IsIndeterminate = false;
                    model.ItemProgress = 0;
                    model.TotalProgress = 0;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
            }
        }
        /// <summary>
        /// A cancelled run or a true result closes the window. A false result or an exception from
        /// DoWork unlocks the UI, shows the errors and keeps it open.
        /// </summary>
        protected void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // If the window is no longer loaded, the result is ignored.
                if (this.IsLoaded == true)
                {
                    if (e.Cancelled)
                    {
                        this.DialogResult = true;
                    }
                    else
                    {
                        if (e.Error != null) Error.Exception = e.Error;
                        // The null check comes first because reading e.Result after an error
                        // throws.
                        if (e.Error == null && (bool)e.Result)
                        {
                            this.DialogResult = true;
                        }
                        else
                        {
                            BaseCommandViewModel model = this.DataContext as BaseCommandViewModel;
                            if (model != null)
                            {
                                model.IsIdle = true;
                                model.IsEnabledCommentBox = model.IsIdle;
                                model.IsIndeterminate = false;
                                model.TotalProgress = 0;
                                model.ItemProgress = 0;
                            }
                            // Returns before Close, so the user can fix input and run again.
                            ObmeLix.Common.Error.Show();
                            return;
                        }
                    }
                    try
                    {
                        // A second Close during the Closed event throws InvalidOperationException,
                        // which is swallowed.
                        Close();
                    }
                    catch (InvalidOperationException)
                    { }//Closedイベント中は２回呼び出されるのでスルー
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }
        #endregion

        #region Window dependencies

        protected void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // Sorting works on the default view of the list's ItemsSource; other view types are
            // ignored.
            ListCollectionView dataView = CollectionViewSource.GetDefaultView(MutexListView.ItemsSource) as ListCollectionView;
            if (dataView == null)
                return;

            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null)
                return;

            // Each sortable header must carry its sort key in Tag.
            string sortBy = headerClicked.Tag.ToString();

            // Remove arrow from previously sorted header 
            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                dataView.SortDescriptions.Clear();
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            // Only a second click on the header already sorted ascending gives descending.
            // Example: clicking Name gives ascending, again gives descending, a third time
            // ascending.
            if (listViewSortCol == headerClicked && listViewSortAdorner.Direction == newDir)
                newDir = ListSortDirection.Descending;

            listViewSortCol = headerClicked;
            listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
            SortDescription sortDescription = new SortDescription(sortBy, newDir);
            dataView.SortDescriptions.Add(sortDescription);
            // Items are ordered by MutexListItemCompare built from the same description.
            dataView.CustomSort = new MutexListItemCompare(sortDescription);
        }

        /// <summary>
        /// Drops arrow, sort keys and comparer; OptionCommandViewModel calls it before replacing
        /// the list, so no arrow shows for an order that is no longer applied.
        /// </summary>
        public void ClearSortColumn()
        {
            ListCollectionView dataView = CollectionViewSource.GetDefaultView(MutexListView.ItemsSource) as ListCollectionView;
            if (dataView == null)
                return;

            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                dataView.SortDescriptions.Clear();
            }
            listViewSortCol = null;
            listViewSortAdorner = null;
            dataView.CustomSort = null;
        }
        #endregion
    }
}
