/*
 * Code-behind for the file-management settings view. On load it fills the exclude list from the
 * settings, and its buttons open dialogs for the database connection and the managed folders.
 * DataSource and Roots are computed from the settings and MutexDirManager rather than stored. So
 * after a dialog closes with OK, the view asks the view model (when the DataContext is a
 * MutexAddinViewModel) to raise their change notifications again, and the bindings read them anew.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;
using ObmeLix.UI.Main.Mutex;

namespace ObmeLix.UI.Main.Setting
{
    /// <summary>
    /// MutexAddinView.xaml の相互作用ロジック
    /// </summary>
    public partial class MutexAddinView : UserControl
    {
        public MutexAddinView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 除外リストは読み込みのたびに設定から作り直す
            var excludes = new ObservableCollection<FilePatternListItem>();
            // The collection is typed to the base FilePatternListItem because SaveExcludeList and
            // the add command cast ItemsSource back to ObservableCollection<FilePatternListItem>.
            // Any other element type would make that cast yield null.
            TLSetting.System.MutexExcludeList.ForEach(item => excludes.Add(new ExcludeFilePatternItem(item)));
            this.ExcludeItems.ItemsSource = excludes;
        }

        // データベースの接続先を設定する
        private void DatabaseButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new AddMutexDBWindow(Window.GetWindow(this));
            // ShowDialog returns bool?, and only an explicit true counts, so closing the window or
            // pressing Cancel leaves everything as it was.
            if (window.ShowDialog() == true)
            {
                // 管理フォルダーは新しい接続先から読み直す
                if (!MutexDirManager.Load())
                {
                    Error.Show(this);
                }
                // Both notifications are raised even when the reload failed, so the view shows
                // whatever MutexDirManager holds after the attempt.
                if (this.DataContext is MutexAddinViewModel viewmodel)
                {
                    viewmodel.RaisePropertyChanged("DataSource");
                    viewmodel.RaisePropertyChanged("Roots");
                }
            }
        }

        // 管理フォルダーを登録する
        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            var window = new AddMutexFolderWindow(Window.GetWindow(this));
            if (window.ShowDialog() == true)
            {
                (this.DataContext as MutexAddinViewModel)?.RaisePropertyChanged("Roots");
            }
        }

        // 選択した管理フォルダーを編集する
        private void EditFolderButton_Click(object sender, RoutedEventArgs e)
        {
            var item = this.RootItems.SelectedItem as MutexRoot;
            if (item == null)
            {
                Message.ShowWarning(this, "編集する管理フォルダーを選択してください。");
                return;
            }
            var window = new AddMutexFolderWindow(Window.GetWindow(this));
            // Loading the selected root before ShowDialog makes the same dialog edit an existing
            // folder instead of adding a new one.
            window.Load(item);
            if (window.ShowDialog() == true)
            {
                (this.DataContext as MutexAddinViewModel)?.RaisePropertyChanged("Roots");
            }
        }
    }
}
