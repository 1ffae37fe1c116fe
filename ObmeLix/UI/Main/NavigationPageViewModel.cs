/*
 * Drives a navigation page: it holds a list of screens, creates one view model per selected screen
 * through reflection and caches it by screen name. It also keeps the system, user and search
 * directory values taken from TLSetting at the last reload and compares them with the current
 * TLSetting to report unsaved changes and which option groups changed. MainWindow.SaveSetting
 * reads those change flags before saving and calls ReloadTempSettingData afterwards, so the
 * comparison starts fresh after every save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Setting;
using ObmeLix.UI.Main.AppInfo;
using ObmeLix.UI.Main.Setting;

namespace ObmeLix.UI.Main
{
    public class NavigationPageViewModel : ViewModelBase
    {
        List<ScreenListItemBase> items = null;
        /// <summary>
        /// Keyed by ScreenListItemBase.Name, so two entries with the same name share one view
        /// model.
        /// </summary>
        Dictionary<string, ViewModelBase> viewModelMap = new Dictionary<string, ViewModelBase>();

        public NavigationPageViewModel(List<ScreenListItemBase> items)
        {
            this.items = items;
            // Storing the current settings here means IsSaved starts true for a new page.
            ReloadTempSettingData();
        }

        public bool IsEnableBack
        {
            // The back button to the main menu is offered only in a standalone window that was not
            // opened with "/VirtualDrive".
            get { return MainWindow.IsLaunchAlone && MainWindow.MoveVirtualDrive == false; }
        }

        public Visibility BackVisibility
        {
            get { return IsEnableBack ? Visibility.Visible : Visibility.Collapsed; }
        }
        public bool IsEnableSaveBtn
        {
            get { return IsSaved == false; }
        }
        /// <summary>
        /// Values taken from TLSetting by ReloadTempSettingData; IsSaved and the change flags
        /// compare them with the current TLSetting.
        /// </summary>
        SystemSettingData system;
        UserSettingData user;
        string search;


        ViewModelBase currentViewModel;
        public ViewModelBase CurrentViewModel
        {
            get { return currentViewModel; }
            set
            {
                var oldValue = this.CurrentViewModel;
                // UnLoaded and Loaded are called only when SetProperty reports a change, so
                // assigning the same instance again triggers neither.
                if (this.SetProperty(ref this.currentViewModel, value))
                {
                    // 現在のVMへの参照が変わったタイミングで、Viewへ通知する必要がある。
                    if (oldValue != null) oldValue.UnLoaded();
                    if (CurrentViewModel != null) CurrentViewModel.Loaded();
                }
            }
        }


        ReadOnlyCollection<ScreenListItemBase> screenList;
        public ReadOnlyCollection<ScreenListItemBase> ScreenList
        {
            get
            {
                // Wraps the list passed to the constructor on first read and returns that same
                // wrapper from then on.
                if (screenList == null)
                {
                    screenList = new ReadOnlyCollection<ScreenListItemBase>(items);
                }
                return screenList;
            }
        }

        ScreenListItemBase selectedScreen;
        public ScreenListItemBase SelectedScreen
        {
            get
            {
                if (selectedScreen == null)
                {
                    // The first read with nothing selected selects the first entry through the
                    // setter, so OnScreenChanged runs and creates its view model.
                    SelectedScreen = ScreenList[0];
                }
                return selectedScreen;
            }
            set
            {
                if (SetProperty(ref selectedScreen, value))
                {
                    OnScreenChanged();
                }
            }
        }



        /// <summary>
        /// Reuses the cached view model for the selected name, otherwise creates one through the
        /// type's parameterless constructor. A null Type returns early and leaves CurrentViewModel
        /// unchanged; an instance that is not a ViewModelBase is not cached and sets
        /// CurrentViewModel to null.
        /// </summary>
        private void OnScreenChanged()
        {
            if (SelectedScreen == null) return;

            ViewModelBase vm = null;
            if (viewModelMap.ContainsKey(SelectedScreen.Name))
            {
                // すでに作成されているViewModelがあればそれを再利用する
                vm = viewModelMap[SelectedScreen.Name];
            }
            else
            {
                if (SelectedScreen.Type == null) return;

                // 無ければ新しく作る
                var instance = SelectedScreen.Type.InvokeMember(null, System.Reflection.BindingFlags.CreateInstance, null, null, null);
                vm = instance as ViewModelBase;
                if (vm != null)
                {
                    viewModelMap.Add(SelectedScreen.Name, vm);
                }
            }
            CurrentViewModel = vm;
        }

        public Visibility SaveVisibility
        {
            get
            {
                var type = this.SelectedScreen?.Type;
                // The save button is collapsed for the version and license screens, which edit no
                // settings.
                return ((type == typeof(VersionInfoViewModel)) || (type == typeof(OpenSourceLicenseViewModel))) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public ICommand Save
        {
            get
            {
                // A new command object is created on every read of Save.
                return CreateCommand((o) =>
                {
                    Error.Init();
                    try
                    {
                        // 色々と時間がかかるので、Waitカーソルに変更
                        var uictrl = o as DependencyObject;
                        // The command parameter must be a DependencyObject; any other value
                        // returns here, and the finally block then passes null to SetCursor.
                        if (uictrl == null) return;
                        Utility.SetCursor(uictrl, Cursors.Wait);

                        // 検索フォルダの重複チェック
                        if (TLSetting.SearchDir.CheckConflict() == false)
                        {
                            Error.Show();
                            return;
                        }

                        if (MainWindow.SaveSetting(uictrl))
                        {
                            // Notifies the binding that the save button state may have changed
                            // after a successful save.
                            RaisePropertyChanged("IsEnableSaveBtn");
                        }
                        else
                        {
                            Error.Show();
                        }
                    }
                    finally
                    {
                        Utility.SetCursor(o as DependencyObject, null);
                    }
                }, (canexecute) =>
                {
                    return !this.IsSaved;
                });
            }
        }

        public bool IsSaved
        {
            // True only when the user and system settings equal the stored ones, TLSetting.IsSaved
            // is set and the search directory text is unchanged.
            get { return user.Equals(TLSetting.User) && system.Equals(TLSetting.System) && TLSetting.IsSaved && search == TLSetting.SearchDir.ToString(); }
        }
        public bool IsAutoHideChanged
        {
            get
            {
                // Any of these three options restarts the search tool after a save.
                if (system.SearchEnable != TLSetting.System.SearchEnable) return true;
                if (user.IsSearchAutoHide != TLSetting.User.IsSearchAutoHide) return true;
                if (user.IsScreenCornerClick != TLSetting.User.IsScreenCornerClick) return true;
                return false;
            }
        }
        public bool IsSWUserDefPropertyChanged
        {
            get
            {
                if (system.SolidWorksPropDescPath != TLSetting.System.SolidWorksPropDescPath) return true;
                // SequenceEqual is order-sensitive, so reordering the same properties also counts
                // as a change.
                if (system.UserDefineProperties.SequenceEqual(TLSetting.System.UserDefineProperties) == false) return true;
                return false;
            }
        }

        public bool IsIndexOptionChanged
        {
            get
            {
                if (system.OwnSearchEnable != TLSetting.System.OwnSearchEnable) return true;
                if (system.SolidWorksEnable != TLSetting.System.SolidWorksEnable) return true;
                if (system.MutexEnable != TLSetting.System.MutexEnable) return true;
                if (system.IndexShowExplorer != TLSetting.System.IndexShowExplorer) return true;
                if (system.IndexWatchModified != TLSetting.System.IndexWatchModified) return true;
                if (system.IndexInternalBufferSize != TLSetting.System.IndexInternalBufferSize) return true;
                if (system.IndexRoutineBuild != TLSetting.System.IndexRoutineBuild) return true;
                if (system.IndexRoutineBuildIntervalMinute != TLSetting.System.IndexRoutineBuildIntervalMinute) return true;
                if (system.IndexOutputLog != TLSetting.System.IndexOutputLog) return true;

                if (system.IndexDatabasePath != TLSetting.System.IndexDatabasePath) return true;
                if (system.IndexExcludeList.SequenceEqual(TLSetting.System.IndexExcludeList) == false) return true;

                // The search directory is compared in its string form, so any change in that text
                // counts as an index option change.
                if (string.Compare(search, TLSetting.SearchDir.ToString()) != 0) return true;

                return false;
            }
        }

        public void ReloadTempSettingData()
        {
            system = TLSetting.System;
            user = TLSetting.User;
            search = TLSetting.SearchDir.ToString();

        }

        /// <summary>
        /// Notifies only view models already created for the file search and file management
        /// screens; a screen not yet opened is skipped and reads LicenseText when it is created.
        /// </summary>
        public void RefreshViewmodelLicenseText()
        {
            foreach (var item in this.ScreenList)
            {
                if (item == null) continue;
                if (item.Type == typeof(MutexAddinViewModel) || item.Type == typeof(SearchAddinViewModel))
                {
                    if (viewModelMap.TryGetValue(item.Name, out var vm))
                    {
                        vm?.RaisePropertyChanged("LicenseText");
                    }
                }
            }
        }
    }
}
