using System;
using System.Collections.Concurrent;
using System.Drawing;
using ObmeLix.Common;

namespace TLSWAddin
{
    /// <summary>
    /// ファイルリストのファイル情報を格納する
    /// </summary>
    internal class FileItemData : MutexItemData
    {
        /// <summary>
        /// Each size stays null until its Create method builds it.
        /// </summary>
        protected Image overlay48 = null;
        protected Image overlay96 = null;
        protected Image overlay256 = null;
        /// <summary>
        /// null until GetPropertyValue first reads the file; then kept until a refresh is asked.
        /// </summary>
        protected ConcurrentDictionary<string, object> propValues = null;

        /// <summary>コンストラクタ</summary>
        /// <param name="name">名称</param>
        /// <param name="path">サーバー側パス</param>
        public FileItemData(string name, string path) :
            base(name, path)
        {
        }

        internal override eDataType dataType { get { return eDataType.eFile; } }
        public override bool IsFolder { get { return false; } }
        /// <summary>
        /// キャッシュとリスト項目の参照キー (サーバー側パス)
        /// </summary>
        public override string DataKey { get { return serverPath; } }

        /// <summary>
        /// チェックアウトしているユーザー
        /// </summary>
        public string CheckoutUserName { get; set; }
        /// <summary>
        /// ローカルのサイズ
        /// </summary>
        public long LocalSize { get; set; }
        /// <summary>
        /// サーバーのサイズ
        /// </summary>
        public long ServerSize { get; set; }

        public Image Overlay16 { get { return overlay16; } }
        public Image Overlay48 { get { return overlay48; } }
        public Image Overlay96 { get { return overlay96; } }
        public Image Overlay256 { get { return overlay256; } }

        /// <summary>
        /// The image is a snapshot of overlayType at call time; call again after the state changes.
        /// </summary>
        public void CreateOverlay16() { overlay16 = CreateOverlay(DisplayMode.eSmall, Const.SmallViewSize); }
        public void CreateOverlay48() { overlay48 = CreateOverlay(DisplayMode.eMedium, Const.MediumViewSize); }
        public void CreateOverlay96() { overlay96 = CreateOverlay(DisplayMode.eLarge, Const.LargeViewSize); }
        public void CreateOverlay256() { overlay256 = CreateOverlay(DisplayMode.eExtraLarge, Const.ExtraLargeViewSize); }

        /// <summary>
        /// 既定のファイルアイコンに状態別のオーバーレイを左上に重ねた画像を作成する
        /// </summary>
        private Image CreateOverlay(DisplayMode mode, int size)
        {
            // The bitmap is returned even if drawing fails, so callers always get a size-by-size
            // image that may be blank.
            Image img = new Bitmap(size, size);
            try
            {
                using (Graphics graphics = Graphics.FromImage(img))
                {
                    Image baseimg = Common.UtilityEx.GetDefaultFileIcon(mode);
                    if (baseimg != null)
                    {
                        // The base icon is stretched to fill the whole square.
                        graphics.DrawImage(baseimg, new Rectangle(0, 0, size, size));
                    }
                    Image overlayimg = Common.UtilityEx.GetOverlayImage(overlayType, mode);
                    if (overlayimg != null)
                    {
                        // The overlay sits at the top-left corner at its own size, clamped to
                        // size. For example, a 32x32 overlay becomes 16x16 on a 16 image and stays
                        // 32x32 on a 48 image.
                        graphics.DrawImage(overlayimg, new Rectangle(0, 0, Math.Min(size, overlayimg.Width), Math.Min(size, overlayimg.Height)));
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(e.ToString());
            }
            return img;
        }

        /// <summary>
        /// ファイルのプロパティ値を読み込む (refresh でなければ読み込み済みの値を使う)
        /// </summary>
        /// <param name="names">プロパティの正規名</param>
        /// <param name="refresh">読み直すか</param>
        /// <returns>値があれば true</returns>
        public bool GetPropertyValue(string[] names, bool refresh)
        {
            // A failed earlier read leaves propValues null, so it is tried again here.
            if (propValues != null && !refresh) return true;
            // Like DateModified, the share copy is read while it is the newer one or is checked
            // out by another user, and whenever there is no working copy.
            string path = OverlayIconType == OverlayType.eRefresh || OverlayIconType == OverlayType.eOtherCheckout || !PathIO.ExistsFile(LocalPath)
                ? ServerPath : LocalPath;
            if (!PathIO.ExistsFile(path)) return false;
            propValues = ObmeLix.Wrapper.Utility.GetSystemPropertiesByName(path, names);
            // Null from the wrapper means both of its attempts failed.
            return propValues != null;
        }

        /// <summary>
        /// プロパティ値を文字列で取得する
        /// </summary>
        /// <param name="canonicalName">プロパティの正規名</param>
        public string GetPropValue(string canonicalName)
        {
            // These three names are answered from the item's own fields without reading the file,
            // matched ignoring case.
            if (string.Equals(canonicalName, "System.FileName", StringComparison.OrdinalIgnoreCase)) return Name;
            if (string.Equals(canonicalName, "System.DateModified", StringComparison.OrdinalIgnoreCase)) return DateModifiedToString;
            if (string.Equals(canonicalName, "Zallevel.SearchManager.MutexUser", StringComparison.OrdinalIgnoreCase)) return CheckoutUserName ?? string.Empty;
            object value = null;
            // An empty string is returned for unread values, a missing name, or a stored null.
            if (propValues == null || string.IsNullOrEmpty(canonicalName) || !propValues.TryGetValue(canonicalName, out value)) return string.Empty;
            return value?.ToString() ?? string.Empty;
        }
    }
}
