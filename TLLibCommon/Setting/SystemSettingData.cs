/*
 * Holds every system-wide setting as one mutable struct, grouped into search, history backup,
 * ErgoMutex access and features, Office and CAD integrations, and index maintenance. Initialize
 * fills a caller's instance in place with defaults, and must run before the list and array fields
 * are used, because a default struct leaves them null. The public fields are what XmlSerializer
 * reads and writes, except those marked XmlIgnore. The ErgoMutex password is stored encrypted as
 * hex in MutexPassword and decrypted on demand by MutexDecryptPassword, which caches the plain
 * text in a private field that ClearSQLServerPassword resets.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;

using ObmeLix.Common;

namespace ObmeLix.Setting
{
    /// <summary>
    /// システム設定データ
    /// </summary>
    public struct SystemSettingData
    {
        /// <summary>
        /// Initialize sets this to Utility.ApplicationVersion, so a fresh instance carries the
        /// running application's version.
        /// </summary>
        public string   Version;                            // バージョン

        // 各設定項目    
        public bool     SearchEnable;                       // CnSearchを有効化
        public bool     OwnSearchEnable;                    // 自社検索を有効にするか
        /// <summary>
        /// Starts as an empty list in Initialize, so no separators are set until they are
        /// configured.
        /// </summary>
        public List<string> SeparateStrList;                // 検索文区切り文字のリスト
        public DateTime SearchLimitDate;                    // 検索が有効となる日付
        /// <summary>
        /// Defaults to 20 in Initialize.
        /// </summary>
        public int      SearchHistoryCount;                 // 検索履歴の数

        public bool     HistoryEnable;                      // 履歴のバックアップを有効にするか
        /// <summary>
        /// Defaults to a "Backup" folder combined onto Const.ZallevelCommonDocument by
        /// PathIO.CombinePath.
        /// </summary>
        public string   HistoryBackupPath;                  // バックアップ先のパスを設定
        /// <summary>
        /// Initialize sets HistoryMaxCount to 100, HistoryTimeSpan to 3 days and HistoryWaitTime to
        /// 1; all four event flags default to true.
        /// </summary>
        public int      HistoryMaxCount;                    // 履歴保存数
        public int      HistoryTimeSpan;                    // 履歴保存間隔（日）
        public bool     HistoryUpdateEvent;                 // UPDATEファイルも保存するか
        public bool     HistoryCreateEvent;                 // CREATEファイルも保存するか
        public bool     HistoryRenameEvent;                 // RENAMEファイルも保存するか
        public bool     HistoryDeleteEvent;                 // DELETEファイルも保存するか
        public int      HistoryWaitTime;                    // 処理待ち時間

        /// <summary>
        /// This flag alone does not enable ErgoMutex use; IsMutexAvailable also requires a
        /// non-empty MutexDataSource.
        /// </summary>
        public bool     MutexEnable;                        // ErgoMutexを有効にするかのフラグ
        public DatabaseType MutexDBType;                    // ErgoMutexのデータベースタイプ 
        public string       MutexDataSource;                // ErgoMutexのデータソース
        public bool         MutexIntegratedSecurity;        // ErgoMutexが統合セキュリティを使うかのフラグ
        public string       MutexInitialCatalog;            // ErgoMutexの初期カタログ
        public string       MutexUserID;                    // ErgoMutexのユーザID
        /// <summary>
        /// Holds the password as a hex string of encrypted bytes, not plain text; read
        /// MutexDecryptPassword to get the usable value.
        /// </summary>
        public string       MutexPassword;                  // ErgoMutexのパスワード
        /// <summary>
        /// Every MutexExp flag, from here through the overlay icon flags, defaults to true in
        /// Initialize.
        /// </summary>
        public bool         MutexExpMainWindow;             // ErgoMutexがメニュー表示を有効にしたフラグ
        public bool         MutexExpDownload;               // ErgoMutexがダウンロード機能を有効にしたフラグ
        public bool         MutexExpCheckout;               // ErgoMutexがチェックアウト機能を有効にしたフラグ
        public bool         MutexExpCheckin;                // ErgoMutexがチェックイン機能を有効にしたフラグ
        public bool         MutexExpCancelCheckout;         // ErgoMutexがチェックアウト取消機能を有効にしたフラグ
        public bool         MutexExpHistory;                // ErgoMutexが履歴照会機能を有効にしたフラグ
        public bool         MutexExpCheckoutOverlayIcon;    // ErgoMutexがチェックアウトアイコンオーバーレイ機能を有効にしたフラグ
        public bool         MutexExpAddOverlayIcon;         // ErgoMutexが追加アイコンオーバーレイ機能を有効にしたフラグ
        public bool         MutexExpUpdateOverlayIcon;      // ErgoMutexが更新アイコンオーバーレイ機能を有効にしたフラグ
        public bool         MutexExpWarningOverlayIcon;     // ErgoMutexが注意アイコンオーバーレイ機能を有効にしたフラグ
        public bool         MutexExpReadonlyOverlayIcon;    // ErgoMutexが参照のみアイコンオーバーレイ機能を有効にしたフラグ
        /// <summary>
        /// XmlSerializer skips this list, so its contents must come from somewhere other than the
        /// serialized settings; Initialize only makes it empty.
        /// </summary>
        [XmlIgnore]
        public List<StringPair>     MutexExtensionLinkList; // ErgoMutexの拡張子対応リスト
        public int          MutexHistoryMaxCount;           // ErgoMutexの履歴表示数
        public bool         MutexCheckinReadonly;           // ErgoMutexのチェックインを読み取り専用で行うかのフラグ
        public bool         MutexHideCompareStr;            // ErgoMutexの比較用文字列を削除するか
        /// <summary>
        /// Wildcard file patterns; Initialize sets four patterns, one of which is "*.sld*".
        /// </summary>
        public string[]     MutexHideCompareFilePatterns;   // ErgoMutex比較用削除する
        public bool         MutexFtpKeepAlive;              // ErgoMutexのFTP時にKeepAliveを使用するか
        /// <summary>
        /// Initialize turns on both KeepAlive and passive mode by default.
        /// </summary>
        public bool         MutexFtpUsePassive;             // ErgoMutexのFTP時にPassive(PASVコマンド)を使用するか

        public bool         MSOfficeEnable;                 // CnMSOfficeの有効化
        /// <summary>
        /// Each extension list is a single comma-separated string without dots, for example
        /// "doc,docx" for Word.
        /// </summary>
        public string       MSOfficeWordExts;               // CnMSOfficeのWordの拡張子
        public string       MSOfficeExcelExts;              // CnMSOfficeのExcelの拡張子
        public string       MSOfficePowerPointExts;         // CnMSOfficeのPowerPointの拡張子

        public bool         CADSUPEREnable;                 // CnCADSUPERの有効化
        public bool         SolidWorksEnable;               // CnSolidWorksの有効化
        public bool         SolidWorksWithRef;              // CnSolidWorksのサブファイルを取得する
        public bool         SolidWorksCheckUsed;            // CnSolidWorksの使用有無のチェック
        public bool         SolidWorksWithRefLinked;        // CnSolidWorksのサブファイルのリンク
        public bool         SolidWorksExpMoveFile;          // CnSolidWorksの参照ファイル移動
        public string       SolidWorksPropDescPath;         // CnSolidWorksのプロパティ定義ファイル
        /// <summary>
        /// XmlSerializer skips this array; Initialize sets it to an empty array rather than null.
        /// </summary>
        [XmlIgnore]
        public StringPair[] UserDefineProperties;           // CnSolidWorksのユーザ定義プロパティ

        public bool         IndexWatchModified;             // ファイルサーバ上のファイルの変更を監視するかのフラグ
        /// <summary>
        /// Initialize sets this to 65536 bytes, which is 64 KiB.
        /// </summary>
        public int          IndexInternalBufferSize;        // 内部バッファの大きさ
        public bool         IndexRoutineBuild;              // 定期メンテナンスを使用するか
        /// <summary>
        /// Defaults to 60 minutes, with IndexRoutineBuild defaulting to true.
        /// </summary>
        public int          IndexRoutineBuildIntervalMinute;// 定期メンテナンスの実行間隔
        public bool         IndexOutputLog;                 // インデックスのログを有効化するかのフラグ
        public bool         IndexShowExplorer;              // エクスプローラのバックアップを表示を有効化するかのフラグ
        public int          IndexThumbnailCount;            // サムネイル生成数
        public int          IndexSearchCount;               // 図面検索数

        public string       IndexDatabasePath;              // インデックスデータベースの場所
        /// <summary>
        /// Wildcard patterns; the defaults exclude files starting with "~" or "$" and the
        /// extensions tmp, db, cslock and zip.
        /// </summary>
        public List<string> IndexExcludeList;               // インデックス対象から除外するファイルのリスト
        /// <summary>
        /// XmlSerializer skips this list, so a deserialized instance keeps whatever value the
        /// struct had before deserialization.
        /// </summary>
        [XmlIgnore]
        public List<string> MutexExcludeList;               // ErgoMutexの除外リスト　IsMutexAvailable == false の場合は空

        /// <summary>
        /// Initialize builds it with StringComparer.OrdinalIgnoreCase, so lookups ignore
        /// differences in letter case.
        /// </summary>
        public DictionaryEx<string, string> MutexDirList;   // ErgoMutexの許可ディレクトリのリスト　IsMutexAvailable == false の場合は空
        
    #region Property

        /// <summary>
        /// Being private, XmlSerializer never writes this field, so the decrypted password stays
        /// out of the saved XML.
        /// </summary>
        private string SQLServerPassword;                   // 復号化したSQLServerのパスワードを保持する変数

        /// <summary>ErgoMutexの復号化したパスワードを返すプロパティ</summary>
        public string MutexDecryptPassword
        {
            // The decryption result is cached only in this struct instance. Copies made before the
            // first read each decrypt again on their own, and an empty result is recomputed on
            // every read.
            get
            {
                // The hex text in MutexPassword is turned into bytes, and those bytes are
                // decrypted with the UTF-8 bytes of MutexInitialCatalog as the key. Changing
                // either field therefore requires ClearSQLServerPassword before the next read.
                if (string.IsNullOrEmpty(this.SQLServerPassword))
                {
                    //復号化したパスワードを保持
                    this.SQLServerPassword = Utility.DecryptString(Utility.HexToByte(MutexPassword), Encoding.UTF8.GetBytes(MutexInitialCatalog));
                }

                return this.SQLServerPassword;
            }
        }

        /// <summary>ErgoMutexの使用ができるか調べるプロパティ</summary>
        public bool IsMutexAvailable
        {
            // For example, MutexEnable true with MutexDataSource empty gives false; both
            // conditions must hold.
            get
            {
                return MutexEnable && string.IsNullOrEmpty(MutexDataSource) == false;
            }
        }
        
    #endregion

        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize(ref SystemSettingData data)
        {
            // The parameter is ref because SystemSettingData is a struct. Passing it by value
            // would fill only a copy and leave the caller's settings unchanged.
            data.Version                  = Utility.ApplicationVersion;
            data.SearchEnable             = false;
            data.OwnSearchEnable          = false;
            data.SeparateStrList          = new List<string>();
            data.SearchLimitDate          = new DateTime(1995, 1, 1);
            data.SearchHistoryCount       = 20;
            data.HistoryEnable            = false;
            // The default backup folder is the Backup subfolder under the common document path.
            data.HistoryBackupPath        = PathIO.CombinePath(Const.ZallevelCommonDocument, "Backup");
            data.HistoryMaxCount          = 100;
            data.HistoryTimeSpan          = 3;
            data.HistoryUpdateEvent       = true;
            data.HistoryCreateEvent       = true;
            data.HistoryRenameEvent       = true;
            data.HistoryDeleteEvent       = true;
            data.HistoryWaitTime          = 1;
            data.MutexEnable              = false;
            data.MutexDBType              = DatabaseType.eSQLServer;
            data.MutexDataSource          = string.Empty;
            data.MutexIntegratedSecurity  = true;
            data.MutexInitialCatalog      = string.Empty;
            data.MutexUserID              = string.Empty;
            data.MutexPassword            = string.Empty;
            data.MutexExpMainWindow       = true;
            data.MutexExpDownload         = true;
            data.MutexExpCheckout         = true;
            data.MutexExpCheckin          = true;
            data.MutexExpCancelCheckout   = true;
            data.MutexExpHistory          = true;
            data.MutexExpCheckoutOverlayIcon  = true;
            data.MutexExpAddOverlayIcon       = true;
            data.MutexExpUpdateOverlayIcon    = true;
            data.MutexExpWarningOverlayIcon   = true;
            data.MutexExpReadonlyOverlayIcon  = true;
            data.MutexExtensionLinkList   = new List<StringPair>();
            data.MutexHistoryMaxCount     = 10;
            data.MutexCheckinReadonly     = false;
            data.MutexFtpKeepAlive        = true;
            data.MutexFtpUsePassive       = true;
            data.MutexHideCompareStr      = true;
            data.MutexHideCompareFilePatterns = new string[]{"*.sld*","*.png","*.bmp","*.jpg" };
            data.MSOfficeEnable           = false;
            data.MSOfficeWordExts         = "doc,docx";
            data.MSOfficeExcelExts        = "xls,xlsx";
            data.MSOfficePowerPointExts   = "ppt,pptx";
            data.CADSUPEREnable           = false;
            data.SolidWorksEnable         = false;
            data.SolidWorksWithRef        = true;
            data.SolidWorksCheckUsed      = true;
            data.SolidWorksWithRefLinked  = true;
            data.SolidWorksExpMoveFile    = true;
            data.SolidWorksPropDescPath   = Const.SolidWorksPropDescPath;
            data.UserDefineProperties     = new StringPair[0];
            data.IndexWatchModified       = true;
            // The index defaults are a 64 KiB buffer, maintenance every 60 minutes, and limits of
            // 10000 thumbnails and 10000 drawing searches.
            data.IndexInternalBufferSize  = 65536;
            data.IndexRoutineBuild        = true;
            data.IndexRoutineBuildIntervalMinute = 60;
            data.IndexOutputLog           = false;
            data.IndexShowExplorer        = false;
            data.IndexThumbnailCount      = 10000;
            data.IndexSearchCount         = 10000;
            data.IndexDatabasePath        = Const.IndexDatabasePath;
            // A new list is created from the array so that callers can add or remove patterns
            // without touching a shared array.
            data.IndexExcludeList         = new List<string>(new[] { "~*", "$*", "*.tmp", "*.db", "*.cslock", "*.zip" });
            data.MutexExcludeList         = new List<string>();
            data.MutexDirList             = new DictionaryEx<string, string>(StringComparer.OrdinalIgnoreCase);
            // Resetting the cache here forces MutexDecryptPassword to decrypt again from the newly
            // set MutexPassword.
            data.SQLServerPassword        = string.Empty;
        }

        /// <summary>
        /// ErgoMutexのパスワードを削除する関数
        /// </summary>
        public void ClearSQLServerPassword()
        {
            // The next read of MutexDecryptPassword decrypts again. Call this after changing
            // MutexPassword or MutexInitialCatalog so that a stale cached value is not returned.
            SQLServerPassword = string.Empty;
        }
    }

}
