/*
 * Runs an action supplied by the caller on a background worker while showing a progress dialog.
 * The dialog closes with DialogResult true when the action finishes or is cancelled. The worker is
 * wired in the constructor and started from the Loaded handler. The action receives the worker, so
 * it can report progress, which the view model exposes for binding, and poll for cancellation.
 * Closing while the worker runs asks the user; on consent the window requests cancellation and
 * waits for the worker before it goes away.
 */
using System;
using System.ComponentModel;
using System.Windows;
using ObmeLix.Common;

namespace ObmeLix.UI.Mutex
{
    public partial class SearchWindow : Window
    {
        BackgroundWorker bgworker = new BackgroundWorker();
        Action<BackgroundWorker> action = null;

        public SearchWindow(Window parent, string title, Action<BackgroundWorker> action)
        {
            InitializeComponent();
            this.Owner = parent;
            this.Title = title;
            this.action = action;
            this.DataContext = new SearchViewModel(this);
            Initialize();

            ShowInTaskbar = false;
        }

        void Initialize()
        {
            bgworker.DoWork += BackgroundWorker_DoWork;
            bgworker.ProgressChanged += BackgroundWorker_ProgressChanged;
            bgworker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            bgworker.WorkerReportsProgress = true;
            bgworker.WorkerSupportsCancellation = true;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var viewmodel = DataContext as SearchViewModel;
            if (viewmodel != null) {
                viewmodel.Progress = 0;
            }

            bgworker.RunWorkerAsync();
        }

        void Window_Closing(object sender, CancelEventArgs e)
        {
            // DialogResult true means completion already set it, so only a close by the user
            // during work asks whether to stop.
            if (bgworker.IsBusy && DialogResult != true) {
                var result = Message.ShowQuestion(this, "処理を中断しますか？", true);

                // Checked again because the worker may finish while the question is open; in that
                // case the close simply goes ahead.
                if (bgworker.IsBusy && DialogResult != true) {
                    if (result) {
                        // The cancel button and the close button are disabled so no second close
                        // request arrives while waiting.
                        cancelbtn.IsEnabled = false;

                        Utility.SetEnableCloseButton(this, false);

                        bgworker.CancelAsync();
                        Utility.WaitEvents(() => bgworker.IsBusy);
                    }
                    else {
                        e.Cancel = true;
                    }
                }
            }
        }

        void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = false;
            e.Cancel = false;

            if (action != null) {
                action(bgworker);
            }

            // Cancellation is judged only after the action returns, so Result is true only for a
            // run with no pending cancel request.
            if (this.bgworker.CancellationPending) {
                e.Cancel = true;
            }
            else {
                e.Result = true;
            }

            Utility.Sleep(250);
        }

        void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Reports that arrive after a cancel request are dropped, so the progress stays put
            // while stopping.
            if (bgworker.CancellationPending)
                return;

            var viewmodel = DataContext as SearchViewModel;
            if (viewmodel == null)
                return;

            viewmodel.Progress = e.ProgressPercentage;
        }
        void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try {
                if (IsLoaded) {
                    // A cancelled run also sets DialogResult true, so the caller cannot tell it
                    // from success by the result alone.
                    if (e.Cancelled) {
                        DialogResult = true;
                    }
                    else {
                        if (e.Error != null) Error.Exception = e.Error;
                        // Result is read only when the run was neither cancelled nor failed, since
                        // reading it otherwise throws. An error or a false result resets progress,
                        // shows the error and leaves the window open.
                        if (e.Error == null && (bool)e.Result) {
                            DialogResult = true;
                        }
                        else {
                            var viewmodel = DataContext as SearchViewModel;
                            if (viewmodel != null) {
                                viewmodel.Progress = 0;
                            }

                            Error.Show(null, null, null);
                            return;
                        }
                    }

                    try {
                        Close();
                    }
                    catch (InvalidOperationException) {
                        return;
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteLine(ex.ToString());
            }
        }
    }

    public class SearchViewModel : ViewModelBase
    {
        SearchWindow window = null;
        int progress = 0;

        public SearchViewModel(SearchWindow window)
        {
            this.window = window;
        }

        public int Progress {
            get {
                return progress;
            }
            set {
                progress = value;
                RaisePropertyChanged("Progress");
            }
        }
    }
}
