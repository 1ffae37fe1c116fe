/*
 * Hosts the main menu page, whose buttons launch the companion tools or open sub-pages inside the
 * hosting navigation window. Each launching handler shows the wait cursor, calls a Utility start
 * method and shows the shared Error dialog when that call returns false. The page-opening handlers
 * build a NavigationPage whose NavigationPageViewModel receives a list of ScreenListItemBase
 * entries, each pairing a display name with the view model type to create. CreateSettingPage is
 * static so that MainWindow can also open the settings page directly on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Remote;
using ObmeLix.Search.Common;
using ObmeLix.Setting;
using ObmeLix.UI.Main.AppInfo;
using ObmeLix.UI.Main.Setting;

namespace ObmeLix.UI.Main
{
    public partial class MainPage : Page
    {
        public MainPage()
        {
            InitializeComponent();

            // MainPageModel only exposes visibility values read from TLSetting.System, so which
            // buttons appear depends on the settings loaded at the time the view model is read.
            this.DataContext = new MainPageModel();
        }

        private void HistoryButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is reset in the finally block, so it is cleared even when the
                // start call throws.
                Utility.SetCursor(this, Cursors.Wait);
                if (Utility.StartHistory() == false)
                {
                    Error.Show(this);
                }
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }
        private void FileMgrButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.SetCursor(this, Cursors.Wait);
                if (Utility.StartMutex() == false)
                {
                    Error.Show(this);
                }
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.SetCursor(this, Cursors.Wait);
                // "/Force" is passed through to StartSearch unchanged; SaveSetting in MainWindow
                // starts the same tool with an empty argument instead.
                if (Utility.StartSearch("/Force") == false)
                {
                    Error.Show(this);
                }
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }
        private void IndexButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.SetCursor(this, Cursors.Wait);
                NavigationPage page = new NavigationPage();
                // The navigation page is built with an empty screen list, unlike the settings and
                // app info pages.
                page.DataContext = new NavigationPageViewModel(new System.Collections.Generic.List<ScreenListItemBase>());
                NavigationService.Navigate(page);
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }
        /// <summary>
        /// Builds the settings navigation page from a fixed list of screens; MainWindow calls it
        /// when it is owned by another window or launched with "/VirtualDrive".
        /// </summary>
        public static NavigationPage CreateSettingPage()
        {
            var list = new System.Collections.Generic.List<ScreenListItemBase>
            {
                new ScreenListItemBase { Name = "ファイル検索", Type = typeof(SearchAddinViewModel) },
                new ScreenListItemBase { Name = "ファイル管理", Type = typeof(MutexAddinViewModel) },
                new ScreenListItemBase { Name = "SOLIDWORKS", Type = typeof(SolidWorksAddinViewModel) }
            };
            // 検索インデックスはMainWindowのコンストラクタで生成された場合、アプリが単独起動した場合のみ表示する。
            if (MainWindow.IsLaunchAlone)
            {
                // IsLaunchAlone is a static flag set by whichever MainWindow constructor ran last.
                list.Add(new ScreenListItemBase { Name = "検索インデックス", Type = typeof(IndexAddinViewModel) });
            }

            NavigationPage page = new NavigationPage
            {
                DataContext = new NavigationPageViewModel(list)
            };
            return page;
        }
        private void AddinButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.SetCursor(this, Cursors.Wait);
                NavigationService.Navigate(CreateSettingPage());
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // The manual's existence is checked first so that a missing file gets its own message
            // rather than the generic error dialog.
            if(PathIO.ExistsFile(Const.Manual) == false)
            {
                Message.ShowError(this, "取扱説明書が存在しません。");
            }
            else if (Utility.OpenApplication(Const.Manual) == false)
            {
                Error.Show(this);
            }
        }

        private void AppInfoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Utility.SetCursor(this, Cursors.Wait);
                NavigationPage page = new NavigationPage();
                // NavigationPageViewModel.SaveVisibility collapses the save button when either of
                // these two screen types is selected.
                page.DataContext = new NavigationPageViewModel(new System.Collections.Generic.List<ScreenListItemBase>
                {
                    new ScreenListItemBase { Name = "バージョン情報", Type = typeof(VersionInfoViewModel) },
                    new ScreenListItemBase { Name = "オープンソースライセンス", Type = typeof(OpenSourceLicenseViewModel) }
                });
                NavigationService.Navigate(page);
            }
            finally
            {
                Utility.SetCursor(this, null);
            }
        }
    }
}
