/*
 * Shows the screen list and the selected screen inside a WPF page, and adds a back button that
 * steps back through the page's navigation history.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObmeLix.UI.Main
{
    /// <summary>
    /// 画面の一覧と、選択した画面（DataContext の NavigationPageViewModel.CurrentViewModel）を表示するページ。
    /// ビューはビューモデルの型ごとに NavigationPage.xaml の DataTemplate で選びます。
    /// </summary>
    public partial class NavigationPage : Page
    {
        public NavigationPage()
        {
            InitializeComponent();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // GoBack throws when the journal has no earlier entry, so this check makes the button
            // do nothing on the first page.
            if (this.NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }
    }
}
