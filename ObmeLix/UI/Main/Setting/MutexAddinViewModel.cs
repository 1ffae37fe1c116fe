/*
 * Exposes the file-management settings to the settings view by reading and writing
 * TLSetting.System directly, so each setter changes the live settings object and raises its own
 * notification. DataSource and Roots have no setters, so the view raises their notifications again
 * after its dialogs change them. The exclude list, held by the view's list control, and
 * HideCompareList, held here, share AddPattern. A command checks the typed pattern, appends it,
 * writes the whole list back into the settings and clears the input on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;

namespace ObmeLix.UI.Main.Setting
{
    /// <summary>
    /// ファイル管理の設定画面のビューモデル。値は TLSetting.System へ直接書き込み、保存は画面の保存ボタンで行います。
    /// データベースの接続先と管理フォルダーはビューから AddMutexDBWindow / AddMutexFolderWindow で設定します。
    /// </summary>
    public class MutexAddinViewModel : ViewModelBase
    {
        public MutexAddinViewModel()
        {
            // The compare-exclusion list is copied once here, so changes made to
            // MutexHideCompareFilePatterns elsewhere do not appear until a new view model is
            // created.
            HideCompareList = new ObservableCollection<FilePatternListItem>(
                TLSetting.System.MutexHideCompareFilePatterns.Select(pattern => new HideCompareFilePatternItem(pattern)));
        }

        /// <summary>
        /// データベースの接続先（SQLite のファイルパス、または SQL Server のサーバー名）
        /// </summary>
        public string DataSource
        {
            get { return TLSetting.System.MutexDataSource; }
        }

        /// <summary>
        /// 登録済みの管理フォルダー
        /// </summary>
        public MutexRoot[] Roots
        {
            get { return MutexDirManager.Roots; }
        }

        /// <summary>
        /// Each boolean and numeric property below follows this pattern: the getter reads and the
        /// setter writes the matching TLSetting.System member, then notifies under its own name.
        /// Nothing is persisted here.
        /// </summary>
        public bool IsEnable
        {
            get { return TLSetting.System.MutexEnable; }
            set
            {
                TLSetting.System.MutexEnable = value;
                RaisePropertyChanged(nameof(IsEnable));
            }
        }

        public bool IsExpMainWindow
        {
            get { return TLSetting.System.MutexExpMainWindow; }
            set
            {
                TLSetting.System.MutexExpMainWindow = value;
                RaisePropertyChanged(nameof(IsExpMainWindow));
            }
        }

        public bool IsExpDownload
        {
            get { return TLSetting.System.MutexExpDownload; }
            set
            {
                TLSetting.System.MutexExpDownload = value;
                RaisePropertyChanged(nameof(IsExpDownload));
            }
        }

        public bool IsExpCheckout
        {
            get { return TLSetting.System.MutexExpCheckout; }
            set
            {
                TLSetting.System.MutexExpCheckout = value;
                RaisePropertyChanged(nameof(IsExpCheckout));
            }
        }

        public bool IsExpCheckin
        {
            get { return TLSetting.System.MutexExpCheckin; }
            set
            {
                TLSetting.System.MutexExpCheckin = value;
                RaisePropertyChanged(nameof(IsExpCheckin));
            }
        }

        public bool IsExpCancelCheckout
        {
            get { return TLSetting.System.MutexExpCancelCheckout; }
            set
            {
                TLSetting.System.MutexExpCancelCheckout = value;
                RaisePropertyChanged(nameof(IsExpCancelCheckout));
            }
        }

        public bool IsExpHistory
        {
            get { return TLSetting.System.MutexExpHistory; }
            set
            {
                TLSetting.System.MutexExpHistory = value;
                RaisePropertyChanged(nameof(IsExpHistory));
            }
        }

        public bool IsExpCheckoutOverlayIcon
        {
            get { return TLSetting.System.MutexExpCheckoutOverlayIcon; }
            set
            {
                TLSetting.System.MutexExpCheckoutOverlayIcon = value;
                RaisePropertyChanged(nameof(IsExpCheckoutOverlayIcon));
            }
        }

        public bool IsExpAddOverlayIcon
        {
            get { return TLSetting.System.MutexExpAddOverlayIcon; }
            set
            {
                TLSetting.System.MutexExpAddOverlayIcon = value;
                RaisePropertyChanged(nameof(IsExpAddOverlayIcon));
            }
        }

        public bool IsExpUpdateOverlayIcon
        {
            get { return TLSetting.System.MutexExpUpdateOverlayIcon; }
            set
            {
                TLSetting.System.MutexExpUpdateOverlayIcon = value;
                RaisePropertyChanged(nameof(IsExpUpdateOverlayIcon));
            }
        }

        public bool IsExpWarningOverlayIcon
        {
            get { return TLSetting.System.MutexExpWarningOverlayIcon; }
            set
            {
                TLSetting.System.MutexExpWarningOverlayIcon = value;
                RaisePropertyChanged(nameof(IsExpWarningOverlayIcon));
            }
        }

        public bool IsExpReadonlyOverlayIcon
        {
            get { return TLSetting.System.MutexExpReadonlyOverlayIcon; }
            set
            {
                TLSetting.System.MutexExpReadonlyOverlayIcon = value;
                RaisePropertyChanged(nameof(IsExpReadonlyOverlayIcon));
            }
        }

        /// <summary>
        /// The value is stored as given, with no range check on what the bound control supplies.
        /// </summary>
        public int HistoryMaxCount
        {
            get { return TLSetting.System.MutexHistoryMaxCount; }
            set
            {
                TLSetting.System.MutexHistoryMaxCount = value;
                RaisePropertyChanged(nameof(HistoryMaxCount));
            }
        }

        public bool IsCheckinReadonly
        {
            get { return TLSetting.System.MutexCheckinReadonly; }
            set
            {
                TLSetting.System.MutexCheckinReadonly = value;
                RaisePropertyChanged(nameof(IsCheckinReadonly));
            }
        }

        public bool IsFtpKeepAlive
        {
            get { return TLSetting.System.MutexFtpKeepAlive; }
            set
            {
                TLSetting.System.MutexFtpKeepAlive = value;
                RaisePropertyChanged(nameof(IsFtpKeepAlive));
            }
        }

        public bool IsFtpUsePassive
        {
            get { return TLSetting.System.MutexFtpUsePassive; }
            set
            {
                TLSetting.System.MutexFtpUsePassive = value;
                RaisePropertyChanged(nameof(IsFtpUsePassive));
            }
        }

        public bool IsHideCompareStr
        {
            get { return TLSetting.System.MutexHideCompareStr; }
            set
            {
                TLSetting.System.MutexHideCompareStr = value;
                RaisePropertyChanged(nameof(IsHideCompareStr));
            }
        }

        #region 除外パターン

        /// <summary>
        /// 除外パターンの入力。変更通知は行わないので、変更したコードが通知します。
        /// </summary>
        public string ExcludePattern { get; set; }

        /// <summary>
        /// ビューの除外リストを表示順に設定へ書き込みます。
        /// </summary>
        public bool SaveExcludeList(MutexAddinView view)
        {
            try
            {
                // The exclude list exists only as the view's ItemsSource, so saving needs the
                // view. If the cast yields null, the Select below throws, and the exception is
                // logged and returned as false.
                var items = view.ExcludeItems.ItemsSource as ObservableCollection<FilePatternListItem>;
                // A new List replaces the setting, so the stored order is the display order at the
                // moment of saving.
                TLSetting.System.MutexExcludeList = new List<string>(items.Select(item => item.FilePattern));
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLine(e.ToString());
            }
            return false;
        }

        public ICommand AddExcludePatternCommand
        {
            get
            {
                // CreateCommand receives the execute action and a can-execute predicate that
                // always returns true. The command parameter is expected to be the MutexAddinView
                // itself.
                return CreateCommand(o =>
                {
                    var view = o as MutexAddinView;
                    // Saving is passed as a lambda so SaveExcludeList runs only after AddPattern
                    // has appended the new item to the same collection.
                    if (view != null && AddPattern(view, view.ExcludeItems.ItemsSource as ObservableCollection<FilePatternListItem>,
                        ExcludePattern, pattern => new ExcludeFilePatternItem(pattern), () => SaveExcludeList(view)))
                    {
                        // The input is cleared only after the pattern was added and saved, so a
                        // rejected or unsaved entry stays in the box for correction.
                        ExcludePattern = string.Empty;
                        RaisePropertyChanged(nameof(ExcludePattern));
                    }
                },
                o =>
                {
                    return true;
                });
            }
        }

        /// <summary>
        /// 入力したパターンを一覧に加えて保存します。空と登録済みのパターンは警告します。
        /// </summary>
        /// <returns>加えて保存したらTrue</returns>
        private static bool AddPattern(MutexAddinView view, ObservableCollection<FilePatternListItem> items, string pattern,
            Func<string, FilePatternListItem> create, Func<bool> save)
        {
            // Null and empty input are rejected here, but whitespace-only input passes this check.
            if (string.IsNullOrEmpty(pattern))
            {
                Message.ShowWarning(view, "空文字は登録できません。");
            }
            else if (items.Any(item => string.Compare(item.FilePattern, pattern, true) == 0))
            {
                // Duplicates are detected ignoring case. For example, with "*.TMP" already listed,
                // typing "*.tmp" reaches this warning and nothing is added.
                Message.ShowWarning(view, "既に登録されたファイルパターンです。");
            }
            else
            {
                // The item is appended before saving because each save reads the whole list back.
                // If the save fails, the item stays in the list and only the error message is
                // shown.
                items.Add(create(pattern));
                if (save())
                    return true;
                Message.ShowError(view, "保存に失敗しました。");
            }
            return false;
        }

        #endregion

        #region 比較時の除外リスト

        /// <summary>
        /// The view model owns this list, unlike the exclude list, so SaveHideCompareList needs no
        /// view argument.
        /// </summary>
        public ObservableCollection<FilePatternListItem> HideCompareList { get; }

        /// <summary>
        /// 比較時の除外パターンの入力。変更通知は行わないので、変更したコードが通知します。
        /// </summary>
        public string HideComparePattern { get; set; }

        /// <summary>
        /// 比較時の除外リストを表示順に設定へ書き込みます（新しい配列にするので、保存前の設定との違いが分かります）。
        /// </summary>
        public bool SaveHideCompareList()
        {
            try
            {
                // Exceptions from writing the setting are logged and turned into false so
                // AddPattern can show its error message.
                TLSetting.System.MutexHideCompareFilePatterns = HideCompareList.Select(item => item.FilePattern).ToArray();
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLine(e.ToString());
            }
            return false;
        }

        public ICommand AddHideComparePatternCommand
        {
            get
            {
                return CreateCommand(o =>
                {
                    var view = o as MutexAddinView;
                    // The method group SaveHideCompareList is the save callback. The view is still
                    // required, but only as the owner for the warning and error messages.
                    if (view != null && AddPattern(view, HideCompareList, HideComparePattern,
                        pattern => new HideCompareFilePatternItem(pattern), SaveHideCompareList))
                    {
                        HideComparePattern = string.Empty;
                        RaisePropertyChanged(nameof(HideComparePattern));
                    }
                },
                o =>
                {
                    return true;
                });
            }
        }

        #endregion
    }
}
