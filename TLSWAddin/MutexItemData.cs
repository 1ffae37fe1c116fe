/*
 * Base record for a tree item tied to a server path and a local path, holding the revision and
 * local dates, the overlay state and cached images. The overlay type, set by
 * RefreshOverlayIconType from the add-in, decides which date DateModified shows and which colour
 * TextColor gives. Whether FTP linkage applies is asked of the TL server at most once and then
 * cached. Subclasses say what kind of item they are and which image key they use.
 */
using System;
using System.Drawing;
using ObmeLix.Common;

namespace TLSWAddin
{
    /// <summary>
    /// Mutex情報を格納する
    /// </summary>
    internal abstract class MutexItemData
    {
        protected const int SIZE_SMALL = 16;

        protected string name = string.Empty;
        protected string serverPath = string.Empty;
        protected string localPath = string.Empty;
        protected DateTime? RevisionDateTime = null;
        protected DateTime? LocalDateTime = null;
        protected OverlayType overlayType = OverlayType.eNone;
        protected Image item16 = null;
        protected Image overlay16 = null;
        /// <summary>
        /// Null until first asked; once set, IsUsedFTP never queries the server again.
        /// </summary>
        protected bool? isUsedFTP = null;

        internal enum eDataType { eRoot, eFolder, eFile }
        internal enum eImageSize { eExtraLarge, eLarge, eMedium, eSmall }

        //--------------------------------------------
        /// <summary>
        /// データの種別
        /// </summary>
        internal abstract eDataType dataType { get; }
        /// <summary>
        /// 画像の参照キー
        /// </summary>
        public abstract string DataKey { get; }
        /// <summary>
        /// フォルダか否か
        /// </summary>
        public abstract bool IsFolder { get; }
        //--------------------------------------------
        public MutexItemData(string name, string serverPath)
        {
            this.name = name;
            this.serverPath = serverPath;
        }
        public MutexItemData(string name, string serverPath, string localPath) : this(name, serverPath) { this.localPath = localPath; }
        /// <summary>
        /// Stores path as either the server path or the local path, leaving the other one empty.
        /// </summary>
        public MutexItemData(string name, string path, bool server)
        {
            this.name = name;
            if (server) serverPath = path;
            else localPath = path;
        }
        /// <summary>
        /// 名前
        /// </summary>
        public string Name
        {
            get { return name; }
        }
        /// <summary>
        /// サーバーパス
        /// </summary>
        public string ServerPath
        {
            get { return serverPath; }
            set { serverPath = value; }
        }
        /// <summary>
        /// ローカルパス
        /// </summary>
        public virtual string LocalPath
        {
            get { return localPath; }
            set { localPath = value; }
        }
        /// <summary>
        /// 保存日付
        /// </summary>
        public DateTime? DateModified
        {
            get
            {
                // Items needing a refresh or checked out by someone else show the server
                // revision's date; all other items show the local file's date.
                return OverlayIconType == OverlayType.eRefresh || OverlayIconType == OverlayType.eOtherCheckout ? RevisionDateTime : LocalDateTime;
            }
        }
        /// <summary>
        /// ローカルの編集日付
        /// </summary>
        public DateTime? LocalDateModified
        {
            get { return LocalDateTime; }
            set { LocalDateTime = value; }
        }
        /// <summary>
        /// リビジョンの日付
        /// </summary>
        public DateTime? RevisionDateModified
        {
            get { return RevisionDateTime; }
            set { RevisionDateTime = value; }
        }
        /// <summary>
        /// 保存日付を文字列に変換する
        /// </summary>
        public string DateModifiedToString
        {
            get
            {
                // Empty text when the chosen date is missing; otherwise the date in the current
                // culture's default format.
                if (!DateModified.HasValue) return string.Empty;
                else return DateModified.ToString();
            }
        }
        /// <summary>
        /// 状態別のオーバーレイタイプを取得する
        /// </summary>
        public OverlayType OverlayIconType
        {
            get { return overlayType; }
            set { overlayType = value; }
        }
        /// <summary>
        /// 状態別のテキストの色を取得する
        /// </summary>
        public Color TextColor
        {
            get
            {
                switch (overlayType)
                {
                    case OverlayType.eOtherCheckout: return Color.Green;
                    case OverlayType.eWarning:
                    case OverlayType.ePlus:
                    case OverlayType.eSelfCheckout: return Color.Red;
                    case OverlayType.eRefresh: return Color.Blue;
                    default: return Color.Black;
                }
            }
        }
        /// <summary>
        /// FTPローカル連携が有効になっているか
        /// </summary>
        public bool IsUsedFTP
        {
            get
            {
                if (!isUsedFTP.HasValue)
                {
                    bool isUsed = false;
                    // Asks about the server path, or the local path when there is none; if no
                    // server object is returned, isUsed stays false and false is cached.
                    SwAddin.GetTLServer()?.IsUsedFTP(string.IsNullOrEmpty(ServerPath) ? LocalPath : ServerPath, out isUsed);
                    isUsedFTP = isUsed;
                }

                return (bool)isUsedFTP;
            }
        }
        /// <summary>
        /// 	状態別のオーバーレイタイプを更新する
        /// </summary>
        public void RefreshOverlayIconType()
        {
            // Uses the same choice as IsUsedFTP: the server path, or the local path when the
            // server path is empty.
            OverlayIconType = SwAddin.GetOverlayType(string.IsNullOrEmpty(ServerPath) ? LocalPath : ServerPath);
            if (!isUsedFTP.HasValue)
            {
                // Reads the property only to fill the cache on the first refresh.
                isUsedFTP = IsUsedFTP;
            }
        }
        /// <summary>
        /// 指定した状態別のオーバーレイタイプのアイコンを取得する
        /// </summary>
        /// <returns></returns>
        public Image GetOverlaySmallIcon(OverlayType type)
        {
            // Scales the small overlay to 16 by 16 pixels as a new image on each call; returns
            // null when no bitmap exists for the type.
            Bitmap bitmap = Common.UtilityEx.GetOverlayImage(type, DisplayMode.eSmall);
            if (bitmap != null)
            {
                return bitmap.GetThumbnailImage(SIZE_SMALL, SIZE_SMALL, null, IntPtr.Zero);
            }

            return null;
        }
    }
}
