/*
 * Code-behind for the search index settings panel. On load it gives itself to its
 * IndexAddinViewModel, starts that view model's status polling, and fills the exclude list from
 * the saved settings; unloading stops the polling. When the panel becomes visible it refreshes the
 * enable switch and reloads the management view. Its buttons open the Windows indexing options and
 * choose a database file.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ObmeLix.Common;
using ObmeLix.Setting;

namespace ObmeLix.UI.Main.Setting
{
    /// <summary>
    /// IndexAddinView.xaml の相互作用ロジック
    /// </summary>
    public partial class IndexAddinView : UserControl
    {
        public IndexAddinView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // View is assigned before StartTimer because the first Refresh passes it to
            // MainWindow.IsSaved.
            if (this.DataContext is IndexAddinViewModel viewmodel)
            {
                viewmodel.View = this;
                viewmodel.StartTimer();
            }

            // A new collection is built from the saved exclude list on every load;
            // ExcludeIndexPatternItem and AddExcludePatternCommand edit this same collection and
            // save it back.
            var excludes = new ObservableCollection<FilePatternListItem>();
            TLSetting.System.IndexExcludeList.ForEach(item => excludes.Add(new ExcludeIndexPatternItem(item)));
            this.ExcludeItems.ItemsSource = excludes;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is IndexAddinViewModel viewmodel)
            {
                viewmodel.StopTimer();
            }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible does any work; hiding the panel does nothing.
            if (e.NewValue is bool && (bool)e.NewValue)
            {
                if (this.DataContext is IndexAddinViewModel viewmodel)
                {
                    // IsEnableOwn reads a shared system setting that may have changed while the
                    // panel was hidden, so the binding is told to read it again.
                    viewmodel.RaisePropertyChanged("IsEnableOwn");
                }
                this.ManagementView.Load();
            }
        }

        private void IndexButton_Click(object sender, RoutedEventArgs e)
        {
            // control.exe with srchadmin.dll opens the Windows Indexing Options control panel.
            Process.Start("control.exe", "srchadmin.dll");
        }

        private void CreateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is IndexAddinViewModel viewmodel)
                {
                    var dir = PathIO.GetParentPath(viewmodel.DatabasePath);
                    var caption = "検索インデックスに使用するデータベースの保存先ファイルパスを指定してください";
                    var save = string.Empty;
                    // The dialog starts in the folder of the current database.
                    if (UtilityEx.ShowFileSaveDialog(this, caption, dir, "db", out save))
                    {
                        // The DatabasePath setter keeps the old value if the chosen path matches
                        // it ignoring case or if its folder is read-only.
                        viewmodel.DatabasePath = save;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Message.ShowError(Window.GetWindow(this), ex.Message);
            }
        }
    }
}
