/*
 * Shared base for history windows that run a BackgroundWorker, report its progress into a
 * BaseHistoryViewModel and a log text box, and close with DialogResult true when the work succeeds
 * or is cancelled. Derived windows supply DoWork, the log box and the cancel button. The view
 * model exposes the revision lists, the reference check state and the progress values the window
 * binds to. RevisionItem wraps one revision for a checkable list and supplies fallback values when
 * the revision is null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ObmeLix.UI.History
{
    public abstract class BaseHistoryWindow : Window
    {
        #region メンバ変数

        protected Core.Manager.MutexManager mutexmgr = null;
        protected GridViewColumnHeader listViewSortCol = null;
        protected SortAdorner listViewSortAdorner = null;

        /// <summary>
        /// The worker's handlers and its progress and cancellation flags are set only by the
        /// constructor that takes a parent window, so the parameterless constructor leaves them
        /// unset.
        /// </summary>
        protected BackgroundWorker bgworker = new BackgroundWorker();

        #endregion

        #region プロパティ

        protected abstract TextBox LogText { get; }
        protected abstract Button CancelButton { get; }

        #endregion

        #region コンストラクタ

        public BaseHistoryWindow() : base()
        {
            mutexmgr = new Core.Manager.MutexManager(this);
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the MutexManager exists before the
        /// owner is set and the worker is configured.
        /// </summary>
        public BaseHistoryWindow(Window parent) : this()
        {
            Owner = parent;

            this.Initialize();

            ShowInTaskbar = false;
        }

        private void Initialize()
        {
            bgworker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            bgworker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged);
            bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);

            bgworker.WorkerReportsProgress = true;
            bgworker.WorkerSupportsCancellation = true;
        }

        #endregion

        #region イベント

        /// <summary>
        /// Closing while the worker runs asks the user first; once DialogResult is true the close
        /// comes from the completion handler and goes through without a prompt.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (bgworker.IsBusy && DialogResult != true)
            {
                var res = ObmeLix.Common.Message.ShowQuestion(this, "処理を中断しますか？", true);

                // The question box blocks this handler, and the worker may finish while it is
                // open, so the state is checked again before acting on the answer.
                if (bgworker.IsBusy && DialogResult != true)
                {
                    if (res)
                    {
                        // The cancel button and the close button are disabled so the user cannot
                        // trigger a second cancel while the worker winds down.
                        CancelButton.IsEnabled = false;
                        ObmeLix.Common.Utility.SetEnableCloseButton(this, false);

                        bgworker.CancelAsync();
                        // The close continues only after bgworker.IsBusy turns false, so the
                        // window never closes while DoWork is still running.
                        ObmeLix.Common.Utility.WaitEvents(() => bgworker.IsBusy, -1);
                    }
                    else
                    {
                        // Declining the question keeps the window open and leaves the worker
                        // running.
                        e.Cancel = true;
                    }
                }
            }
        }

        protected abstract void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e);

        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Progress reports that arrive after a cancel request are dropped, so the bars and the
            // log stop changing once the user has cancelled.
            if (bgworker.CancellationPending) return;

            var vm = this.DataContext as BaseHistoryViewModel;
            if (vm == null) return;

            // UserState selects which bar a report feeds: null sets the per-item bar; a string
            // sets the total bar and, if non-empty, appends that text as one log line. Reports
            // with any other UserState type are ignored.
            if (e.UserState == null)
            {
                vm.ItemProgress = e.ProgressPercentage;
            }
            else if (e.UserState is string)
            {
                vm.TotalProgress = e.ProgressPercentage;
                if (!string.IsNullOrEmpty(e.UserState as string))
                {
                    LogText.AppendText(e.UserState + Environment.NewLine);
                    LogText.ScrollToEnd();
                }
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Nothing is done if the window is no longer loaded, such as when it has already
                // been closed.
                if (this.IsLoaded)
                {
                    if (e.Cancelled)
                    {
                        // A cancelled run counts as a normal end: DialogResult becomes true and
                        // the window closes.
                        DialogResult = true;
                    }
                    else
                    {
                        // An exception from DoWork is shown as a failure; otherwise DoWork must
                        // set a bool Result.
                        if (e.Error != null) ObmeLix.Common.Error.Exception = e.Error;
                        if (e.Error == null && (bool)e.Result)
                        {
                            DialogResult = true;
                        }
                        else
                        {
                            // On failure the window stays open: the view model goes back to idle,
                            // the item bar is reset to 0 and the stored error is shown.
                            var vm = this.DataContext as BaseHistoryViewModel;
                            if (vm != null)
                            {
                                vm.IsIdle = true;
                                vm.ItemProgress = 0;
                            }

                            ObmeLix.Common.Error.Show(null, null, null);
                            return;
                        }
                    }

                    try
                    {
                        // An InvalidOperationException from Close only ends this handler; any
                        // other exception in it is caught by the outer block and written to the
                        // log.
                        Close();
                    }
                    catch (InvalidOperationException) { return; }
                }
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Log.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Sorts the list by the Tag of the clicked header, which must hold a property path of the
        /// row items. Only one sort column is active at a time. Clicking column A gives ascending,
        /// A again gives descending, A a third time gives ascending, and clicking B after that
        /// gives ascending on B.
        /// </summary>
        protected void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var listView = sender as ListView;
            if (listView == null) return;

            var column = e.OriginalSource as GridViewColumnHeader;
            if (column == null || column.Tag == null) return;

            string field = column.Tag.ToString();

            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                listView.Items.SortDescriptions.Clear();
            }

            System.ComponentModel.ListSortDirection newDir = System.ComponentModel.ListSortDirection.Ascending;
            if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
                newDir = System.ComponentModel.ListSortDirection.Descending;

            listViewSortCol = column;
            listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
            listView.Items.SortDescriptions.Add(new SortDescription(field, newDir));
        }

        #endregion
    }


    /// <summary>
    /// Binding source for history windows; it keeps a back reference to its window, and each setter
    /// raises PropertyChanged so the bound controls update.
    /// </summary>
    public class BaseHistoryViewModel : ViewModelBase
    {
        #region メンバ変数

        protected BaseHistoryWindow window = null;
        protected bool idle = true;
        protected int totalprogress = 0;
        protected int itemprogress = 0;
        /// <summary>
        /// Backing value for WithRef; it stays false whenever no reference item is valid.
        /// </summary>
        protected bool withref = false;

        #endregion

        #region コンストラクタ

        public BaseHistoryViewModel(BaseHistoryWindow window)
        {
            this.window = window;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// Neither collection is created here; a derived view model must set both before WithRef or
        /// VisibleRef is read.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Core.Manager.Revision> Collection { get; protected set; }
        public System.Collections.ObjectModel.ObservableCollection<RevisionItem> RefCollection { get; protected set; }

        public virtual bool WithRef
        {
            get
            {
                return withref;
            }
            set
            {
                // The stored flag becomes true only if at least one reference item is valid, yet
                // every item below is set from the requested value, so invalid items always end up
                // unchecked.
                withref = RefCollection.Any(item => item.IsValid) ? value : false;
                RaisePropertyChanged("WithRef");

                foreach (var rev in RefCollection)
                {
                    rev.IsChecked = value && rev.IsValid;
                }
            }
        }

        public Visibility VisibleRef
        {
            get
            {
                // References are shown only when the system setting flag is on and at least one
                // revision's master path is a supported reference type.
                if (!Setting.TLSetting.System.SolidWorksEnable) return Visibility.Collapsed;

                return Collection.Any(item => ObmeLix.Common.PathIO.IsSupportedReference(item.MasterPath)) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Comment { get; set; }

        public bool IsIdle
        {
            get { return idle; }
            set
            {
                idle = value;
                RaisePropertyChanged("IsIdle");
            }
        }

        public int ItemProgress
        {
            get { return itemprogress; }
            set
            {
                itemprogress = value;
                RaisePropertyChanged("ItemProgress");
            }
        }

        public int TotalProgress
        {
            get { return totalprogress; }
            set
            {
                totalprogress = value;
                RaisePropertyChanged("TotalProgress");
            }
        }

        #endregion
    }

    /// <summary>
    /// Checkable row for one revision: it copies display values from the wrapped Revision and greys
    /// out rows that are not valid.
    /// </summary>
    public class RevisionItem : ViewModelBase
    {
        #region メンバ変数

        private bool ischecked = true;

        #endregion

        #region プロパティ

        /// <summary>
        /// Virtual so a derived row can mark itself invalid; the base row is always valid.
        /// </summary>
        public virtual bool IsValid
        {
            get
            {
                return true;
            }
        }

        public Core.Manager.Revision Rev { get; private set; }

        public virtual bool IsChecked
        {
            // An invalid row reads as unchecked even when the stored flag is true.
            get { return ischecked && IsValid; }
            set
            {
                ischecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        public string ItemName
        {
            get { return Rev?.Name; }
        }

        public System.IO.WatcherChangeTypes Type
        {
            // A null revision gives null text, WatcherChangeTypes.All as the type and a Date of
            // zero ticks (DateTime.MinValue).
            get { return Rev?.Type ?? System.IO.WatcherChangeTypes.All; }
        }

        public DateTime Date
        {
            get { return Rev?.Date ?? new DateTime(0); }
        }

        public string UserName
        {
            get { return Rev?.UserName; }
        }

        public string Comment
        {
            get { return Rev?.Comment; }
        }

        public System.Windows.Media.SolidColorBrush Background
        {
            get { return IsValid ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.LightGray; }
        }

        #endregion

        #region コンストラクタ

        public RevisionItem(Core.Manager.Revision rev)
        {
            Rev = rev;

            // A row starts checked exactly when it is valid.
            this.IsChecked = this.IsValid;
        }

        #endregion
    }
}
