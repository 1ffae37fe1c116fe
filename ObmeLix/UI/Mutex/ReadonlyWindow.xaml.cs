/*
 * Shows a dialog that sets or clears the read-only flag on a list of items, and runs the change on
 * a background worker. The window is forced to command mode. It binds a ReadonlyViewModel whose
 * IsReadonly choice drives both the OK button label and the flag passed to the manager. Clicking
 * OK may ask for confirmation and then calls the inherited Execute. The worker handler reads the
 * view model back from the worker argument.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ObmeLix.Common;
using ObmeLix.Core;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    public partial class ReadonlyWindow : BaseCommandWindow
    {
        public ReadonlyWindow(Window parent, MutexItem[] items)
            : base(parent, items)
        {
            InitializeComponent();
            this.IsForceCommand = true;
            this.DataContext = new ReadonlyViewModel(this, items);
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
            var model = DataContext as ReadonlyViewModel;
            if (model == null) return;

            // Brushes.LightGray is a shared instance, so this compares by reference. Only rows
            // painted with that exact brush trigger the question, and the prompt treats those rows
            // as files whose setting cannot change.
            if (model.ViewCollection.Any(item => item.Background == Brushes.LightGray)) {
                if(!Message.ShowQuestion(this, "読み取り専用の設定を変更できないファイルがあります。\r\n処理を続行しますか？", true)) return;
            }

            Execute();
        }

        protected override void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try {
                var viewmodel = e.Argument as ReadonlyViewModel;
                if (viewmodel == null) return;

                // Result stays false unless the manager reports success, so a failed run or an
                // early exception leaves it false.
                e.Result = false;
                e.Cancel = false;

                if (mutexmgr.Readonly(viewmodel.ViewCollection.Select(item => item.Item).ToArray(), viewmodel.IsReadonly, bgworker)) {
                    e.Result = true;
                }

                if (this.bgworker.CancellationPending) {
                    e.Cancel = true;
                }

                Utility.Sleep(250);
            }
            catch(Exception ex) {
                Log.WriteLine(ex);
                Message.ShowError(this, ex.Message);
            }
        }
    }

    public class ReadonlyViewModel : BaseCommandViewModel
    {
        bool isreadonly = true;

        public ReadonlyViewModel(ReadonlyWindow window, MutexItem[] items)
            : base(window, items)
        {

        }

        public override string WindowTitle {
            get {
                return "読み取り専用の設定";
            }
        }

        protected override MutexCmdType CommandType {
            get {
                return MutexCmdType.eReadonly;
            }
        }

        /// <summary>
        /// Setting this also raises ButtonText, because the label comes from the same flag; new
        /// dialogs start with true.
        /// </summary>
        public bool IsReadonly {
            get {
                return isreadonly;
            }
            set {
                isreadonly = value;
                RaisePropertyChanged("IsReadonly");
                RaisePropertyChanged("ButtonText");
            }
        }

        public string ButtonText {
            get {
                return isreadonly ? "読み取り専用にする" : "解除する";
            }
        }
    }
}
