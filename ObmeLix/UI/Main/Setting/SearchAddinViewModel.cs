/*
 * Binds the file-search settings: each getter and setter goes straight to the settings object and
 * raises a notification under the property's own name.
 */
using ObmeLix.Setting;

namespace ObmeLix.UI.Main.Setting
{
    /// <summary>
    /// ファイル検索の設定画面のビューモデル。値は TLSetting へ直接書き込み、保存は画面の保存ボタンで行います。
    /// 変更すると、保存時に検索バーが再起動されます（NavigationPageViewModel.IsAutoHideChanged）。
    /// </summary>
    public class SearchAddinViewModel : ViewModelBase
    {
        public bool IsEnable
        {
            get { return TLSetting.System.SearchEnable; }
            set
            {
                TLSetting.System.SearchEnable = value;
                RaisePropertyChanged(nameof(IsEnable));
            }
        }

        /// <summary>
        /// Unlike IsEnable, which lives in TLSetting.System, the auto-hide and corner-click flags
        /// are stored in TLSetting.User.
        /// </summary>
        public bool IsAutoHide
        {
            get { return TLSetting.User.IsSearchAutoHide; }
            set
            {
                TLSetting.User.IsSearchAutoHide = value;
                RaisePropertyChanged(nameof(IsAutoHide));
            }
        }

        public bool IsScreenCornerClick
        {
            get { return TLSetting.User.IsScreenCornerClick; }
            set
            {
                TLSetting.User.IsScreenCornerClick = value;
                RaisePropertyChanged(nameof(IsScreenCornerClick));
            }
        }
    }
}
