/*
 * Base class for the move/rename wizard pages. Each page has its own BackgroundWorker and
 * MutexManager, and subclasses override the button flags and OnNextButton. RunWorker hands the
 * worker a work function and a navigation action. DoWork runs the function off the UI thread and
 * stores the action as the result only when the function returns true. RunWorkerCompleted, back on
 * the UI thread, then either navigates or shows the recorded error, so a failed step keeps the
 * user on the current page.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// ウィザードのページ。次へボタンの処理はバックグラウンドで実行し、成功すると結果のデリゲートで次のページに進む
    /// </summary>
    public class WizardBasePage : Page
    {
        /// <summary>
        /// Subclasses pass this worker to their MutexManager calls, and IsBusy reports its state.
        /// </summary>
        protected BackgroundWorker bgworker = new BackgroundWorker();
        protected MutexManager mutexmgr = null;

        public WizardBasePage(WizardWindow window, int index)
        {
            this.Window = window;
            this.Index = index;
            mutexmgr = new MutexManager(window);

            bgworker.WorkerReportsProgress = true;
            bgworker.WorkerSupportsCancellation = true;
            bgworker.DoWork += BackgroundWorker_DoWork;
            bgworker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            // The default columns are added at Loaded because the derived class's
            // InitializeComponent, which assigns its listview, runs after this base constructor. A
            // list whose XAML already defines a View keeps it.
            Loaded += (sender, e) =>
            {
                // 列のない一覧にはファイル名とフォルダーの列を表示
                if (ListView != null && ListView.View == null)
                {
                    var view = new GridView();
                    // GridViewColumnHeaderClickedHandler uses these binding paths (ItemName,
                    // FolderPath) as its sort keys.
                    view.Columns.Add(new GridViewColumn { Header = "名前", DisplayMemberBinding = new Binding("ItemName"), Width = 200 });
                    view.Columns.Add(new GridViewColumn { Header = "フォルダー", DisplayMemberBinding = new Binding("FolderPath"), Width = 360 });
                    ListView.View = view;
                }
            };
        }

        public WizardWindow Window { get; private set; }

        public int Index { get; private set; }

        /// <summary>
        /// ウィンドウのタイトル（ビューモデルの見出し）
        /// </summary>
        public new string Title
        {
            // Hides Page.Title with new, so only code typed as WizardBasePage sees the view-model
            // heading. It returns an empty string when the DataContext is not a
            // WizardBaseViewModel.
            get { return (DataContext as WizardBaseViewModel)?.PageTitle ?? string.Empty; }
        }

        /// <summary>
        /// 「移動」または「名前の変更」
        /// </summary>
        protected string CommandName
        {
            get { return (Window.DataContext as WizardViewModel)?.TitlePage5; }
        }

        /// <summary>
        /// 参照元のうち、自分がチェックアウトしているファイル（参照先を書き換えるファイル）
        /// </summary>
        protected MutexItem[] CheckedOutUsedItems
        {
            // Window.UsedItems is filtered again on each access, so checkouts done on an earlier
            // page change what later pages list and process.
            get { return Window.UsedItems.Where(item => item.IsCheckoutMySelf).ToArray(); }
        }

        public bool IsBusy
        {
            get { return bgworker.IsBusy; }
        }

        /// <summary>
        /// 一覧
        /// </summary>
        protected virtual ListView ListView
        {
            // Null by default, so pages without a list get neither the default columns nor
            // sorting.
            get { return null; }
        }

        public virtual bool HasPreviousButton
        {
            get { return true; }
        }

        public virtual bool HasNextButton
        {
            get { return true; }
        }

        public virtual bool HasSkipButton
        {
            get { return false; }
        }

        public virtual bool HasFinishButton
        {
            get { return false; }
        }

        /// <summary>
        /// 次へボタンの処理（次のページを表示）
        /// </summary>
        public virtual void OnNextButton(Frame frame, Page nextpage)
        {
            frame.NavigationService.Navigate(nextpage);
        }

        /// <summary>
        /// 完了ボタンの処理
        /// </summary>
        public virtual void OnFinishButton()
        {
        }

        /// <summary>
        /// 次のページに進むデリゲートを返す処理を、カーソルをビジーにしてバックグラウンドで開始
        /// </summary>
        protected void RunWorker(Frame frame, Page nextpage, Func<bool> work)
        {
            // Error.Init is called before the work starts, since DoWork records failures in
            // Error.Message for the completion handler to show.
            Error.Init();
            Utility.SetCursor(Window, System.Windows.Input.Cursors.Wait);
            // The argument packs the work at index 0 and the navigation at index 1, the order
            // DoWork unpacks them in. RunWorkerAsync throws InvalidOperationException if the
            // worker is still busy.
            bgworker.RunWorkerAsync(new object[] { work, new Action(() => frame.NavigationService.Navigate(nextpage)) });
            // Called right after the start, while IsBusy is true, and again in the completion
            // handler once the worker has finished.
            Window.UpdateWindow();
        }

        /// <summary>
        /// RunWorker の処理の実行
        /// </summary>
        protected virtual void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                object[] args = e.Argument as object[];
                var work = args?[0] as Func<bool>;
                // A false result leaves Result null, which the completion handler treats as
                // failure.
                if (work != null && work())
                {
                    e.Result = args[1];
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
                // Exceptions are caught here instead of reaching e.Error, so the message is stored
                // in Error for the completion handler to show.
                Error.Message = ex.Message;
            }
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Utility.SetCursor(Window, null);
            // Navigation runs only when the worker was not cancelled, did not fault and produced
            // the action. In every other case Error.Show reports the failure and the page stays.
            var next = e.Cancelled || e.Error != null ? null : e.Result as Action;
            if (next != null)
            {
                next();
            }
            else
            {
                Error.Show(Window);
            }
            Window.UpdateWindow();
        }

        /// <summary>
        /// 列見出しのクリックで一覧を並べ替え（同じ列の2回目は降順）
        /// </summary>
        protected void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            // Only columns that use a DisplayMemberBinding with a Binding give a sort key. The
            // padding header and template columns give null and are ignored.
            var header = e.OriginalSource as GridViewColumnHeader;
            var path = (header?.Column?.DisplayMemberBinding as Binding)?.Path?.Path;
            if (path == null || ListView?.ItemsSource == null) return;

            var view = CollectionViewSource.GetDefaultView(ListView.ItemsSource);
            // For example, clicking Name once sorts ItemName ascending. A second click finds the
            // first sort ascending on ItemName and switches to descending. A third click finds
            // descending and returns to ascending. Clicking a different column always starts
            // ascending.
            var direction = view.SortDescriptions.Count > 0 && view.SortDescriptions[0].PropertyName == path && view.SortDescriptions[0].Direction == ListSortDirection.Ascending
                ? ListSortDirection.Descending : ListSortDirection.Ascending;
            // Only one sort key is kept, so clearing drops the previous column's order.
            view.SortDescriptions.Clear();
            view.SortDescriptions.Add(new SortDescription(path, direction));
        }
    }
}
