/*
 * Shared base for the mutex command dialogs. Each constructor loads the XAML, shows the comment
 * box only for comment commands, and installs a MutexCommandViewModel that reads its title and
 * command type back from this window. OK calls Execute. The worker's DoWork takes the view model
 * from its argument, passes every item in ViewCollection and the comment to the subclass's Run,
 * and sets Result and Cancel from the outcome. Subclasses supply only the title, the command type
 * and Run, and optionally turn on the comment box.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// ダウンロード・チェックアウト・チェックイン・キャンセル・削除のダイアログの共通部分。
    /// 一覧のアイテム（参照・関連ファイルを含む）すべてに、サブクラスのコマンドを実行します。
    /// </summary>
    public abstract partial class MutexCommandWindow : BaseCommandOptionWindow
    {
        protected MutexCommandWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        {
            InitializeComponent();
            // IsCommentCommand is a virtual call made during construction, so a subclass override
            // runs before the subclass's own constructor body.
            this.commentbox.Visibility = IsCommentCommand ? Visibility.Visible : Visibility.Collapsed;
            this.DataContext = new MutexCommandViewModel(this, paths);
        }

        protected MutexCommandWindow(Window parent, MutexItem[] items)
            : base(parent, items)
        {
            InitializeComponent();
            // Only the parent-window constructor centers the dialog on its owner; the handle-based
            // one keeps the default placement.
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.commentbox.Visibility = IsCommentCommand ? Visibility.Visible : Visibility.Collapsed;
            this.DataContext = new MutexCommandViewModel(this, items);
        }

        /// <summary>
        /// ウィンドウのタイトル（実行ボタンの表示）
        /// </summary>
        public abstract string CommandTitle { get; }

        public abstract MutexCmdType CommandType { get; }

        /// <summary>
        /// コメントを付けて実行するコマンドか
        /// </summary>
        protected virtual bool IsCommentCommand {
            get {
                return false;
            }
        }

        /// <summary>
        /// アイテムにコマンドを実行します。
        /// </summary>
        protected abstract bool Run(MutexItem[] items, string comment);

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

        protected virtual void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            Execute();
        }

        protected override void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try {
                var viewmodel = e.Argument as MutexCommandViewModel;
                if (viewmodel == null) return;

                // Result stays false unless Run reports success; if the argument is not the view
                // model, the method returns before setting either value.
                e.Result = false;
                e.Cancel = false;

                // Every row is passed, including rows grayed out because the item does not allow
                // the command; Run receives them all.
                if (Run(viewmodel.ViewCollection.Select(item => item.Item).ToArray(), viewmodel.Comment)) {
                    e.Result = true;
                }

                // Checked only after Run returns, so a cancel requested during Run marks the work
                // cancelled even when Run returned true.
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

    public class MutexCommandViewModel : OptionCommandViewModel
    {
        public MutexCommandViewModel(MutexCommandWindow window, MutexItem[] items)
            : base(window, items)
        {
        }

        public MutexCommandViewModel(MutexCommandWindow window, string[] paths)
            : base(window, paths)
        {
        }

        /// <summary>
        /// Both constructors accept only a MutexCommandWindow, so this cast of the base window
        /// field holds.
        /// </summary>
        public override string WindowTitle {
            get {
                return ((MutexCommandWindow)window).CommandTitle;
            }
        }

        protected override MutexCmdType CommandType {
            get {
                return ((MutexCommandWindow)window).CommandType;
            }
        }
    }
}
