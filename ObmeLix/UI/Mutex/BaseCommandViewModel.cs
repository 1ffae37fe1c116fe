/*
 * Holds the state of a command dialog: the selected items wrapped as list rows for the subclass's
 * command type, and progress, comment and idle flags that notify bindings on every set. The path
 * constructor turns paths into items and chains to the item constructor, so both build origins and
 * ViewCollection the same way. Subclasses supply the title and command type. Load only reports
 * whether any rows exist, and Open launches the existing local copies of the files.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// コマンドウィンドウのビューモデルの基底クラス。
    /// 選択されたアイテムの一覧と、進捗・ログの表示状態を持ちます。
    /// </summary>
    public abstract class BaseCommandViewModel : ViewModelBase
    {
        /// <summary>
        /// Set before the rows are built, so overrides that read it, such as MutexCommandViewModel
        /// casting it to read the title and command type, already see it.
        /// </summary>
        protected BaseCommandWindow window = null;
        // 選択されたアイテム
        protected List<MutexCommandListItem> origins = null;

        bool isidle = true;
        bool isenabledcommentbox = true;
        bool isindeterminate = false;
        int itemprogress = 0;
        int totalprogress = 0;
        SolidColorBrush progresscolor = Brushes.LimeGreen;
        string comment = string.Empty;

        public BaseCommandViewModel(BaseCommandWindow window, MutexItem[] items)
        {
            this.window = window;
            // CommandType is virtual and is called here from the base constructor, so an override
            // runs before its own class's constructor body and must not depend on that class's
            // fields.
            this.origins = items.Select(item => new MutexCommandListItem(item, CommandType, MutexItemGroupType.eSelectedItem)).ToList();
            // The observable collection starts with the same row objects but is a separate list,
            // so adding or removing rows here leaves origins unchanged.
            this.ViewCollection = new ObservableCollection<MutexCommandListItem>(origins);
        }

        public BaseCommandViewModel(BaseCommandWindow window, string[] paths)
            : this(window, paths.Select(path => new MutexItem(path)).ToArray())
        {
        }

        public abstract string WindowTitle { get; }

        protected abstract MutexCmdType CommandType { get; }

        /// <summary>
        /// 一覧に表示するアイテム（コマンドの対象）
        /// </summary>
        public ObservableCollection<MutexCommandListItem> ViewCollection { get; protected set; }

        public bool IsIdle {
            get {
                return isidle;
            }
            set {
                isidle = value;
                RaisePropertyChanged("IsIdle");
            }
        }

        public bool IsEnabledCommentBox {
            get {
                return isenabledcommentbox;
            }
            set {
                isenabledcommentbox = value;
                RaisePropertyChanged("IsEnabledCommentBox");
            }
        }

        public bool IsIndeterminate {
            get {
                return isindeterminate;
            }
            set {
                isindeterminate = value;
                RaisePropertyChanged("IsIndeterminate");
            }
        }

        public int ItemProgress {
            get {
                return itemprogress;
            }
            set {
                itemprogress = value;
                RaisePropertyChanged("ItemProgress");
            }
        }

        public int TotalProgress {
            get {
                return totalprogress;
            }
            set {
                totalprogress = value;
                RaisePropertyChanged("TotalProgress");
            }
        }

        public SolidColorBrush ProgressColor {
            get {
                return progresscolor;
            }
            set {
                progresscolor = value;
                RaisePropertyChanged("ProgressColor");
            }
        }

        public string Comment {
            get {
                return comment;
            }
            set {
                comment = value;
                RaisePropertyChanged("Comment");
            }
        }

        /// <summary>
        /// 一覧を読み込みます。対象のアイテムが無ければFalse。
        /// </summary>
        public virtual bool Load(bool async = true)
        {
            // The base version ignores async; an empty selection gives false and anything else
            // gives true.
            return origins.Count > 0;
        }

        /// <summary>
        /// 選択されたファイルを作業フォルダーから開きます。
        /// </summary>
        public virtual void Open()
        {
            // Only non-folder rows whose work-folder copy exists are opened, and it reads origins,
            // so rows added to ViewCollection later are not opened.
            origins.Where(item => !item.IsFolder && item.Item.Exists(false)).ToList().ForEach(item => Utility.OpenApplication(item.Item.LocalPath));
        }
    }
}
