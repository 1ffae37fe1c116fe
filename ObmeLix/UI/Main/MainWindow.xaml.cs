/*
 * Hosts the settings user interface as a navigation window that either runs on its own or is owned
 * by another window. It loads TLSetting on load; on closing it offers to save unsaved changes and
 * then either shows a reboot message or restarts the main tool. SaveSetting writes the settings
 * and restarts the indexer or search tool when the related options changed. It locates the active
 * NavigationPageViewModel through the window's content, so save and close work only while a
 * NavigationPage is shown.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using ObmeLix.Common;
using ObmeLix.Remote;
using ObmeLix.Setting;
using ObmeLix.UI.Main.AppInfo;
using ObmeLix.UI.Main.Setting;

namespace ObmeLix.UI.Main
{
    public partial class MainWindow : System.Windows.Navigation.NavigationWindow
    {
        /// <summary>
        /// Static and shared by every window; read by MainPage.CreateSettingPage, SaveSetting and
        /// NavigationPageViewModel.IsEnableBack.
        /// </summary>
        public static bool IsLaunchAlone = false;
        /// <summary>
        /// True only when the standalone window received "/VirtualDrive"; it sends the window
        /// straight to the settings page and hides the back button.
        /// </summary>
        public static bool MoveVirtualDrive = false; 
        /// <summary>
        /// When nonzero, Closing raises its parent window to topmost and refreshes it, and Closed
        /// lowers it to not-topmost again.
        /// </summary>
        IntPtr parentwnd = IntPtr.Zero;

        public MainWindow(string cmdarg = null)
        {
            InitializeComponent();

            IsLaunchAlone = true;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The match is exact and case-sensitive: a null or any other argument gives false.
            MoveVirtualDrive = ("/VirtualDrive" == cmdarg);
        }
        public MainWindow(Window parent)
        {
            InitializeComponent();

            IsLaunchAlone = false;
            this.Owner = parent;
            // An owned window stays out of the taskbar and opens the settings page on load.
            this.ShowInTaskbar = false;
        }

        private void NavigationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A load failure is reported but loading continues, so the window still opens.
                if (TLSetting.Load() == false)
                {
                    Error.Show(this);
                }

                // 一旦最前面に
                this.Topmost = true;
                this.Activate();

                // An owned window skips the main menu and opens the settings page directly.
                if (IsLaunchAlone == false)
                {
                    Navigate(MainPage.CreateSettingPage());
                }
                // 上書きインストール後にexplorer位置がずれるので、常駐アプリが起動した時に位置を戻す
                // 再起動の仕方で上手く戻るタイミングと戻らないタイミングがあるのでスレッド化
                new System.Threading.Tasks.Task(() =>
                {
                    // Waits 500 ms on a worker thread so the UI thread is not blocked; the window
                    // stays topmost for that time.
                    System.Threading.Tasks.Task.Delay(500).Wait();
                    // Topmost and Navigate touch the window, so they must run back on the UI
                    // thread through the Dispatcher.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.Topmost = false;
                        if (MoveVirtualDrive)
                        {
                            Navigate(MainPage.CreateSettingPage());
                        }
                    });
                }).Start();
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Order matters: the parent window is raised first, then unsaved settings are offered for
        /// saving, then a reboot message is shown or the main tool is restarted. Any exception
        /// shows the error dialog and cancels the close.
        /// </summary>
        private void NavigationWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (parentwnd != IntPtr.Zero)
                {   // エクスプローラの設定ウィンドウ(TOP)だった場合
                    ObmeLix.Common.Native.SetWindowPos(ObmeLix.Common.Native.GetParent(parentwnd), ObmeLix.Common.Native.HWND_TOPMOST, 0, 0, 0, 0, ObmeLix.Common.Native.SWP_NOSIZE | ObmeLix.Common.Native.SWP_NOMOVE);   // -1:一番前に表示
                    ObmeLix.Search.Common.Navigate.RefreshExplorer(parentwnd);   // [履歴追加]のメニュー表示を更新するため。
                }

                // IsSaved returns true when no NavigationPageViewModel is found, so closing from
                // the main menu never asks to save.
                if (IsSaved(this) == false)
                {
                    if(Message.ShowQuestion(this, "設定を保存しますか？", true))
                    {
                        if (SaveSetting(this) == false)
                        {
                            Error.Show(this);
                        }
                    }
                }

                if (TLSetting.IsNeedReboot)
                {
                    MessageEx.ShowRebootMessage(this);
                }
                else
                {
                    Utility.StartStartup();// 本体の再作動
                }
            }
            catch
            {
                Error.Show(this);
                e.Cancel = true;
            }
        }

        private void NavigationWindow_Closed(object sender, EventArgs e)
        {
            if (parentwnd != IntPtr.Zero)
            {   // エクスプローラの設定ウィンドウ(TOP)だった場合
                ObmeLix.Common.Native.SetWindowPos(ObmeLix.Common.Native.GetParent(parentwnd), ObmeLix.Common.Native.HWND_NOTTOPMOST, 0, 0, 0, 0, ObmeLix.Common.Native.SWP_NOSIZE | ObmeLix.Common.Native.SWP_NOMOVE);   // -2:常にNOTOPMOST
            }
        }


        /// <summary>
        /// Saves TLSetting and, when restart is true, applies the changes by restarting the
        /// affected tools; it returns false when no view model is found or the save fails.
        /// </summary>
        public static bool SaveSetting(DependencyObject uictrl, bool restart = true)
        {
            var viewmodel = GetNavigationPageViewModel(uictrl);
            if (viewmodel == null) return false;

            // The change flags are read before ReloadTempSettingData, because after the reload the
            // stored values equal TLSetting and every flag would read false.
            var isIndexOptionChanged = viewmodel.IsIndexOptionChanged;
            var isAutoHideChanged = viewmodel.IsAutoHideChanged;
            var isSWUserDefPropertyChanged = viewmodel.IsSWUserDefPropertyChanged;

            if (TLSetting.Save(IsLaunchAlone, isSWUserDefPropertyChanged) == false)
            {
                return false;
            }
            viewmodel.ReloadTempSettingData();

            if (restart)
            {
                if (isSWUserDefPropertyChanged == true)
                {
                    if (Message.ShowShieldQuestion(uictrl, "ユーザー定義プロパティの登録", "ユーザー定義プロパティをレジストリ登録します。\nよろしいですか？", "エクスプローラーに反映させるには、エクスプローラーを再起動する必要があります。", "登録する", "キャンセル") == true)
                    {
                        if (Utility.StartSWShellEx(true) == false)
                        {
                            Error.Show(uictrl);
                        }
                    }
                    else
                    {
                        // Declining the registry registration marks the settings unsaved, so the
                        // save button stays enabled and closing asks again.
                        TLSetting.IsSaved = false;
                    }
                }

                if (isIndexOptionChanged == true)
                {   // インデキシングオプションが変更された場合
                    // The indexer is always stopped when an index option changed and started again
                    // in the background only if OwnSearchEnable is still set.
                    Utility.KillApplication(TLIndexData.FileTitle);
                    if (TLSetting.System.OwnSearchEnable)
                    {
                        Utility.StartIndexer(IndexerCommand.eStartSearch, false); // インデクサー : バックグラウンド
                    }
                }

                if (isAutoHideChanged == true)
                {   // タイムリープバーが自動的に隠れるオプションが変更された場合
                    // For example, turning IsSearchAutoHide off kills the search tool and does not
                    // start it again, because the start condition is then false.
                    Utility.KillApplication(TLSearchData.FileTitle);
                    if (TLSetting.System.SearchEnable && TLSetting.User.IsSearchAutoHide)
                    {
                        Utility.StartSearch("");
                    }
                }
            }

            return true;
        }

        public static bool IsSaved(DependencyObject uictrl)
        {
            var viewmodel = GetNavigationPageViewModel(uictrl);
            return viewmodel?.IsSaved ?? true;
        }
        /// <summary>
        /// Runs the lookup through the control's Dispatcher so it can be called from any thread; it
        /// returns null when uictrl is null, its window is not a MainWindow, or the content is not
        /// a NavigationPage.
        /// </summary>
        public static NavigationPageViewModel GetNavigationPageViewModel(DependencyObject uictrl)
        {
            NavigationPageViewModel viewmodel = null;
            uictrl?.Dispatcher.Invoke(() =>
            {
                if ((Utility.GetWindow(uictrl) is MainWindow window) == false) return;
                if ((window.Content is NavigationPage page) == false) return;
                viewmodel = (page.DataContext as NavigationPageViewModel);
            });
            return viewmodel;
        }
    }
}
