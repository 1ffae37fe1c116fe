/*
 * Code-behind for the download dialog. The folder button lets the user pick a save folder, which
 * is written to the settings through the view model. OK checks that a folder and at least one
 * revision exist, then resets the progress values and starts the background worker. On the worker
 * thread, DoWork joins the main revision with any checked referenced ones, if those are shown and
 * enabled. It then hands them to the shared manager's Download along with the folder from
 * SaveFolderPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;

namespace ObmeLix.UI.History
{
    public partial class DownloadWindow
        : BaseHistoryWindow
    {
        public DownloadWindow(Window parent, Revision item)
            : base(parent)
        {
            InitializeComponent();
            // item must not be null. Its master file name is added to the title.
            this.Title = String.Format("{0} ({1})", this.Title, PathIO.GetName(item.MasterPath));
            this.DataContext = new DownloadViewModel(this, item);
        }

        protected override System.Windows.Controls.TextBox LogText
        {
            get { return logtext; }
        }

        protected override System.Windows.Controls.Button CancelButton
        {
            get { return cancelbtn; }
        }

        private void ButtonLocalPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DownloadViewModel vm = this.DataContext as DownloadViewModel;
                if (vm != null)
                {
                    string text = "保存先のフォルダーパスを指定してください";
                    string path = String.Empty;
                    // The dialog opens at the stored folder. The view model is updated only when a
                    // folder is confirmed, and its setter also stores it in the settings.
                    if (UtilityEx.ShowFolderBrowserDialog(this, text, RegSettingData.RevisionSaveAsPath, out path))
                    {
                        //UI更新
                        vm.SaveFolderPath = path;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the dialog or the settings are shown but not logged.
                Message.ShowError(this, ex.Message);
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            DownloadViewModel vm = this.DataContext as DownloadViewModel;
            if (vm == null) return;

            // The stored folder is checked, since SaveFolderPath adds the revision's DateName to it.
            if (String.IsNullOrEmpty(RegSettingData.RevisionSaveAsPath))
            {
                Message.ShowError(this, "保存先パスを入力してください");
                return;
            }

            // Count() here is the LINQ count over the Collection.
            if (vm.Collection.Count() == 0)
            {
                Message.ShowError(this, "ダウンロードするファイルがありません");
                return;
            }

            vm.IsIdle = false;
            vm.TotalProgress = 0;
            vm.ItemProgress = 0;
            Error.Init();
            // The view model goes to the worker as its argument, and DoWork reads it back from
            // e.Argument.
            this.bgworker.RunWorkerAsync(this.DataContext);
        }

        protected override void BackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                DownloadViewModel vm = e.Argument as DownloadViewModel;
                if (vm == null) return;

                e.Result = false;
                e.Cancel = false;//Cancel

                var items = vm.Collection.ToList();
                if (items == null || items.Count == 0) return;

                // Referenced revisions are added only when their list is visible, WithRef is on,
                // and the item is checked. Each checked RevisionItem gives its Rev.
                if (vm.VisibleRef == Visibility.Visible && vm.WithRef)
                    items.AddRange(vm.RefCollection.Where(i => i.IsChecked).Select<RevisionItem, Revision>(o => o.Rev));

                // The target is SaveFolderPath, so files go under a subfolder named by the
                // revision's DateName. Result becomes true only when Download reports success.
                if (this.mutexmgr.Download(items.ToArray(), vm.SaveFolderPath, this.bgworker))
                {
                    e.Result = true;
                }

                // Cancellation is checked only after Download returns. The worker is handed to
                // Download, which may respond to it earlier.
                if (this.bgworker.CancellationPending)
                {
                    e.Cancel = true;
                }

                Utility.Sleep(250);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and shown here, so Result keeps its last value and the
                // worker completes without an error.
                Log.WriteLine(ex);
                Message.ShowError(this, ex.Message);
            }
        }
    }
}
