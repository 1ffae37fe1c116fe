/*
 * Wizard page where the user chooses a destination folder when moving, or edits new names when
 * renaming. Its view model lists the source items sorted by name and starts the folder at the
 * first item's folder. On Next, each row is checked with SetDest against that folder, or against
 * the row's own folder when renaming. Only when all rows pass is the source-to-destination map
 * stored on the window before moving on.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ObmeLix.Common;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// WizardDestPage.xaml の相互作用ロジック（移動先フォルダー、または新しいファイル名）
    /// </summary>
    public partial class WizardDestPage : WizardBasePage
    {
        public WizardDestPage(WizardWindow window, int index)
            : base(window, index)
        {
            InitializeComponent();

            DataContext = new WizardDestViewModel(this);
        }

        protected override ListView ListView
        {
            get { return listview; }
        }

        /// <summary>
        /// 移動先フォルダー
        /// </summary>
        public string SaveFolderPath
        {
            get { return (DataContext as WizardDestViewModel)?.SaveFolderPath; }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as WizardDestViewModel;
            if (vm == null) return;

            string path;
            // The current folder opens the dialog, and on cancel the path is left unchanged.
            if (UtilityEx.ShowFolderBrowserDialog(Window, "移動先フォルダー", vm.SaveFolderPath, out path))
            {
                vm.SaveFolderPath = path;
            }
        }

        /// <summary>
        /// 移動先を確認して、移動するファイルと移動先をウィンドウに渡す
        /// </summary>
        public override void OnNextButton(Frame frame, Page nextpage)
        {
            var vm = DataContext as WizardDestViewModel;
            if (vm == null) return;

            // An empty folder blocks only moving. When renaming, each row keeps its own folder, so
            // the folder box is ignored.
            if (Window.IsMoveFile && string.IsNullOrEmpty(vm.SaveFolderPath))
            {
                Message.ShowError(Window, "移動先フォルダーを指定してください。");
                return;
            }
            // Checking stops at the first failing row and shows its message. Rows checked before
            // it keep their new DestItem, but MoveItems is not updated until all rows pass.
            foreach (var item in vm.Collection)
            {
                string message;
                if (!item.SetDest(Window.IsMoveFile ? vm.SaveFolderPath : item.FolderPath, out message))
                {
                    Message.ShowError(Window, message);
                    return;
                }
            }
            // DestItem is set on every row at this point, because any failed SetDest returned
            // early.
            Window.MoveItems = vm.Collection.ToDictionary(item => item.Item, item => item.DestItem);

            base.OnNextButton(frame, nextpage);
        }

        /// <summary>
        /// 移動先ページのビューモデル
        /// </summary>
        public class WizardDestViewModel : WizardBaseViewModel
        {
            private string saveFolderPath = null;

            public WizardDestViewModel(WizardDestPage page)
                : base(page)
            {
                // The rows and their order are fixed here, so changes to SrcItems after
                // construction are not reflected.
                Collection = new ObservableCollection<MutexDetailListItem>(
                    Page.Window.SrcItems.OrderBy(item => item.Name, new StrNatComparer(true)).Select(item => new MutexDetailListItem(item)));
                // Starts from the folder of the first row after sorting, or null when there are no
                // source items.
                saveFolderPath = Collection.FirstOrDefault()?.FolderPath;
            }

            /// <summary>
            /// 移動するファイル（新しいファイル名と移動先）
            /// </summary>
            public ObservableCollection<MutexDetailListItem> Collection { get; private set; }

            public string SaveFolderPath
            {
                get { return saveFolderPath; }
                set
                {
                    saveFolderPath = value;
                    RaisePropertyChanged("SaveFolderPath");
                }
            }

            public bool IsMoveFile
            {
                get { return Page.Window.IsMoveFile; }
            }

            public Visibility FolderVisibility
            {
                // Collapsed rather than Hidden, so in rename mode the folder controls take no
                // space.
                get { return IsMoveFile ? Visibility.Visible : Visibility.Collapsed; }
            }

            public override string PageTitle
            {
                get { return IsMoveFile ? "移動先フォルダーの指定" : "新しいファイル名の指定"; }
            }

            public override string PageDesc
            {
                get { return IsMoveFile ? "ファイルの移動先フォルダーを指定してください。" : "新しいファイル名を入力してください。"; }
            }
        }
    }
}
