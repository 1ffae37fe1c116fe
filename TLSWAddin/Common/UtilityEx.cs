using System.Drawing;
using ObmeLix.Common;

namespace TLSWAddin.Common
{
    /// <summary>
    /// タスクペインの画像を返すユーティリティ
    /// </summary>
    internal static class UtilityEx
    {
        /// <summary>
        /// 詳細・小アイコン表示は 16 ピクセル、それ以外のアイコン表示は大きい画像
        /// </summary>
        private static bool IsSmall(DisplayMode mode)
        {
            // Content view counts as small, so it also gets the 16-pixel images.
            return mode == DisplayMode.eSmall || mode == DisplayMode.eDetail || mode == DisplayMode.eContent;
        }

        /// <summary>
        /// 既定のファイルアイコンを取得する
        /// </summary>
        public static Bitmap GetDefaultFileIcon(DisplayMode mode)
        {
            // Any other mode, including values not listed here, gets the large image.
            return IsSmall(mode) ? Properties.Resources.d8 : Properties.Resources.d8_2332;
        }

        /// <summary>
        /// 状態別のオーバーレイ画像を取得する (状態がなければ null)
        /// </summary>
        public static Bitmap GetOverlayImage(OverlayType type, DisplayMode mode)
        {
            switch (type)
            {
                // All overlays but refresh use the same image in every display mode.
                case OverlayType.eWarning: return Properties.Resources.warning16;
                case OverlayType.ePlus: return Properties.Resources.openlocal16;
                case OverlayType.eRefresh: return IsSmall(mode) ? Properties.Resources.dd : Properties.Resources.dd_2334;
                case OverlayType.eSelfCheckout: return Properties.Resources.securitykey16;
                case OverlayType.eOtherCheckout: return Properties.Resources.securitykey16_red;
                case OverlayType.eReadonly: return Properties.Resources.folderlock16;
                // No overlay gives null, and CreateOverlay then draws only the base icon.
                default: return null;
            }
        }
    }
}
