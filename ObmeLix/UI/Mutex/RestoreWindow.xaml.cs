/*
 * Shows a dialog that restores either a list of items or one chosen revision, and runs the restore
 * on a background worker. OK needs a non-empty comment and a confirmation before it calls the
 * inherited Execute. The worker handler then picks which manager overload to call, based on
 * whether a revision was supplied.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObmeLix.Common;
using ObmeLix.Core;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    public partial class RestoreWindow : BaseCommandWindow
    {
        public RestoreWindow(Window parent, MutexItem[] items)
            : base(parent, items)
        {
            InitializeComponent();
            this.DataContext = new RestoreViewModel(this, items);
        }

        private Revision rev = null;

        /// <summary>
        /// Dialog that restores the given revision as the file's latest revision.
        /// </summary>
        public RestoreWindow(Window parent, Revision rev)
            : this(parent, new MutexItem[] { new MutexItem(rev.MasterPath) })
        {
            // The chained constructor has already built the view model from one item made from the
            // revision's master path. Storing the revision here switches the worker to the
            // revision overload.
            this.rev = rev;
        }

        protected override TextBox LogText {
            get {
                return logtext;
            }
        }

        protected override Button CancelButton {
            get {
                return cancelbtn;
            }
        }

        protected override ListView MutexListView {
            get {
                return listview;
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            var model = DataContext as RestoreViewModel;
            if (model == null) return;

            // A null or empty comment stops the run here, before the confirmation prompt.
            if (string.IsNullOrEmpty(model.Comment)) {
                Message.ShowError(this, "コメントを入力してください");
                return;
            }

            if (!Message.ShowQuestion(this, "選択アイテムを復元します。よろしいですか？", true)) {
                return;
            }

            Execute();
        }
        protected override void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try {
                var viewmodel = e.Argument as RestoreViewModel;
                if (viewmodel == null) return;

                e.Result = false;
                e.Cancel = false;

                // With a revision, success means the manager returned a non-null value; otherwise
                // the item overload's boolean result decides.
                if (rev != null ? mutexmgr.Restore(rev, viewmodel.Comment, bgworker) != null : mutexmgr.Restore(viewmodel.ViewCollection.Select(item => item.Item).ToArray(), viewmodel.Comment, bgworker)) {
                    e.Result = true;
                }

                // Cancellation is checked after the manager returns, so a cancelled run can still
                // have Result true if the manager reported success.
                if (this.bgworker.CancellationPending) {
                    e.Cancel = true;
                }

                Utility.Sleep(250);
            }
            catch (Exception ex) {
                Log.WriteLine(ex);
                Message.ShowError(this, ex.Message);
            }
        }
    }

    public class RestoreViewModel : BaseCommandViewModel
    {
        public RestoreViewModel(RestoreWindow window, MutexItem[] items)
            : base(window, items)
        {

        }

        public override string WindowTitle
        {
            get
            {
                return "復元";
            }
        }

        protected override MutexCmdType CommandType {
            get {
                return MutexCmdType.eRestore;
            }
        }
    }
}
