/*
 * Code-behind for the branch dialog. The OK handler requires a comment and a confirmation. It then
 * marks the view model busy, resets item progress and errors, and starts the base window's
 * background worker with the view model as argument. The DoWork override runs on that worker
 * thread.
 */
using System;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.History
{
    public partial class BranchWindow
        : BaseHistoryWindow
    {
        public BranchWindow(Window parent, Revision item)
            : base(parent)
        {
            InitializeComponent();
            this.DataContext = new BranchViewModel(this, item);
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
            BranchViewModel vm = this.DataContext as BranchViewModel;
            if (vm == null) return;

            // The comment typed into the view model must not be empty before anything starts.
            if (String.IsNullOrEmpty(vm.Comment))
            {
                Message.ShowError(this, "コメントを入力してください");
                return;
            }

            if (!Message.ShowQuestion(this, "選択履歴を分岐します。よろしいですか？", true))
                return;

            // These are set before the worker starts, so the view shows the busy state at once.
            vm.IsIdle = false;
            vm.ItemProgress = 0;
            Error.Init();
            this.bgworker.RunWorkerAsync(this.DataContext);
        }

        protected override void BackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                BranchViewModel vm = e.Argument as BranchViewModel;
                if (vm == null) return;

                // Result stays false on every path. Cancel becomes true only when a cancellation
                // was requested before the check below.
                e.Result = false;
                e.Cancel = false;//Cancel

                if (this.bgworker.CancellationPending)
                {
                    e.Cancel = true;
                }

                Utility.Sleep(250);
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
                Message.ShowError(this, ex.Message);
            }
        }
    }
}
