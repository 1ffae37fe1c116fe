/*
 * Code-behind for the delete dialog. After a confirmation, OK marks the view model busy, resets
 * item progress and errors, and runs the base window's background worker. On the worker thread,
 * DoWork passes every revision in the Collection to the shared manager's Delete together with the
 * worker, and Delete's result becomes the worker's Result.
 */
using System;
using System.Linq;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.History
{
    public partial class DeleteWindow
        : BaseHistoryWindow
    {
        public DeleteWindow(Window parent, Revision[] items)
            : base(parent)
        {
            InitializeComponent();
            // With an empty array the title stays as it is. Otherwise only the first item's master
            // file name is added.
            if (items.Length != 0)
                this.Title = String.Format("{0} ({1})", this.Title, PathIO.GetName(items[0].MasterPath));
            this.DataContext = new DeleteViewModel(this, items);
        }

        protected override System.Windows.Controls.TextBox LogText
        {
            get { return logtext; }
        }

        protected override System.Windows.Controls.Button CancelButton
        {
            get { return cancelbtn; }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            DeleteViewModel vm = this.DataContext as DeleteViewModel;
            if (vm == null) return;

            if (!Message.ShowQuestion(this, "選択履歴を削除します。よろしいですか？", false))
                return;

            vm.IsIdle = false;
            vm.ItemProgress = 0;
            Error.Init();
            this.bgworker.RunWorkerAsync(this.DataContext);
        }

        protected override void BackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                DeleteViewModel vm = e.Argument as DeleteViewModel;
                if (vm == null) return;

                e.Result = false;
                e.Cancel = false;//Cancel

                var dels = vm.Collection.ToArray();
                // An empty list returns with Result still false.
                if (dels == null || dels.Length == 0) return;
                if (this.mutexmgr.Delete(dels, this.bgworker))
                {
                    e.Result = true;
                }

                Utility.Sleep(250);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and shown here, so they never reach the worker's
                // completion as errors. If Delete threw, Result stays false.
                Log.WriteLine(ex);
                Message.ShowError(this, ex.Message);
            }
        }
    }
}
