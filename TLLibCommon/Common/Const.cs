/*
 * Holds the application's shared constants, computed settings paths, shared brushes and icons, and
 * the string keys other code uses as command-line switches, registry paths and property names.
 * Path properties are recomputed on every read. InstallDir comes from this library's assembly
 * location. The two base folders come from the machine-wide shared documents folder and the
 * per-user local application data folder. The file properties append a fixed file name to one of
 * those base folders, usually creating the folder first. Failures are logged and turned into null
 * for the base folders and string.Empty for the file paths, so callers should test results with
 * IsNullOrEmpty. Static fields such as Dispatcher are set during the type's static initialization,
 * so Dispatcher captures the dispatcher of the thread that triggers it.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Windows.Threading;
using Microsoft.VisualBasic.FileIO;
using System.Diagnostics;
using SearchOption = System.IO.SearchOption;

namespace ObmeLix.Common
{
    /// <summary>
    /// 定数クラス
    /// </summary>
    public static class Const
    {
        /// <summary> 試用期間(日) </summary>
        public const ushort MaxTrialDay = 30;
        /// <summary> 最大版数数 </summary>
        public const int MaxRevisionCount = 10;
        /// <summary> 進捗バー表示の基準=1000件 </summary>
        public const int MaxProgressFile = 1000;
        /// <summary> 排他処理によるチェックイン・アウトの最大待ち時間 ms = 15秒 </summary>
        public const int WaitEventTimeout = 15000;
        /// <summary> 排他処理によるチェックイン・アウトの最大待ち時間(若干短く) </summary>
        public const int WaitEventInterval = 250;
        /// <summary> 排他処理によるチェックイン・アウトの最大待ち回数 </summary>
        public const int WaitEventCount = 60;
        /// <summary> 最前面表示を解除するまでの遅延時間 ms </summary>
        public const int UnTopmostDelayTime = 750;
        /// <summary> 図面、SFCを並べるときの許容誤差ピクセル </summary>
        public const int AlignmentTolerance = 10;
        /// <summary> Windowsの検索可能なExpansiveCondition数 </summary>
        public const int MaxOwnSearchExpCount = 64;
        /// <summary> Search Managerの現在の最大IndexCount数 </summary>
        public const int MaxIndexCount = 100;
        /// <summary> TLNative.dllのAPIを呼び出すための最大メモリー.呼び出しでTimeoutが続発した場合の対策 </summary>
        public const int MaxTLNativeMemoryUsage = 100 * 1024 * 1024;
        /// <summary> NothingResultのリテラル </summary>
        public const string NothingResultText = "(値なし)";
        /// <summary> 重複ファイル等の仮ファイル拡張子 </summary>
        public const string TEMP_FILEEXT = ".smtmp";
        /// <summary> ファイル上書き時のバックアップファイル拡張子 </summary>
        public const string BACKUP_FILEEXT = ".smbkp";
        /// <summary> 共通クエリ </summary>
        public const string SEARCHMS_FILENAME = "SearchManager";
        /// <summary> search-ms拡張子 </summary>
        public const string SEARCHMS_FILEEXT = ".search-ms";
        /// <summary> 日付フォーマット </summary>
        public const string DateFormat = "yyyy/MM/dd HH:mm:ss";
        /// <summary> 現在ユーザーレジストリ・ユーザー設定パス </summary>
        public const string HKCUUserInfo = @"HKEY_CURRENT_USER\SOFTWARE\Zallevel\SearchManager2\UserInfo";
        /// <summary> 現在ユーザーレジストリ・インストール設定パス </summary>
        public const string HKCUSearchManager = @"HKEY_CURRENT_USER\SOFTWARE\Zallevel\SearchManager2";

        /// <summary> ローカルマシンレジストリ・インストール設定パス </summary>
        public const string HKLMSearchManager = @"HKEY_LOCAL_MACHINE\SOFTWARE\ZALLEVEL\SearchManager2";

        /// <summary> SLDPRT </summary>
        public const string EXT_SLDPRT = ".SLDPRT";

        /// <summary> SLDASM </summary>
        public const string EXT_SLDASM = ".SLDASM";

        /// <summary> SLDDRW </summary>
        public const string EXT_SLDDRW = ".SLDDRW";

        /// <summary> CSD </summary>
        public const string EXT_CSD = ".CSD";

        /// <summary> CSP </summary>
        public const string EXT_CSP = ".CSP";

        /// <summary> CST </summary>
        public const string EXT_CST = ".CST";

        /// <summary> DXF </summary>
        public const string EXT_DXF = ".DXF";

        /// <summary> DWG </summary>
        public const string EXT_DWG = ".DWG";

        /// <summary> /Show </summary>
        public const string MUTEX_SHOW = "/Show";

        /// <summary> /Edit </summary>
        public const string MUTEX_EDIT = "/Edit";

        /// <summary> /Download </summary>
        public const string MUTEX_DOWNLOAD = "/Download";

        /// <summary> /Checkout </summary>
        public const string MUTEX_CHECKOUT = "/Checkout";

        /// <summary> /Checkin </summary>
        public const string MUTEX_CHECKIN = "/Checkin";

        /// <summary> /Cancel </summary>
        public const string MUTEX_CANCEL = "/Cancel";

        /// <summary> /History </summary>
        public const string MUTEX_HISTORY = "/History";

        /// <summary> /AutoDownload </summary>
        public const string MUTEX_AUTODOWNLOAD = "/AutoDownload";

        /// <summary> /MoveFile </summary>
        public const string MUTEX_MOVEFILE = "/MoveFile";

        /// <summary> /RenameFile </summary>
        public const string MUTEX_RENAMEFILE = "/RenameFile";

        /// <summary> /Delete </summary>
        public const string MUTEX_DELETE = "/Delete";

        /// <summary> /VirtualDrive </summary>
        public const string MAIN_VIRTUALDRIVE = "/VirtualDrive";

        /// <summary> /Force </summary>
        public const string SEARCH_FORCE = "/Force";

        /// <summary> /RegSubst </summary>
        public const string REG_SUBST = "/RegSubst";

        /// <summary> /UnregSubst </summary>
        public const string UNREG_SUBST = "/UnregSubst";

        /// <summary> /RegSWShellEx </summary>
        public const string REG_SWSHELLEX = "/RegSWShellEx";

        /// <summary> /UnregSWShellEx </summary>
        public const string UNREG_SWSHELLEX = "/UnregSWShellEx";

        /// <summary> TLStandAloneDialog /OpenFile </summary>
        public const string STANDALONE_OPENFILE = "/OpenFile";

        /// <summary> TLStandAloneDialog /SaveFile </summary>
        public const string STANDALONE_SAVEFILE = "/SaveFile";

        /// <summary> TLStandAloneDialog /SelectFolder </summary>
        public const string STANDALONE_SELECTFOLDER = "/SelectFolder";

        /// <summary> CADSUPERAPIの正常時リターン値 </summary>
        public const int EXTERN_TRUE = 0;

        /// <summary> CADSUPERAPIの異常時リターン値 </summary>
        public const int EXTERN_FALSE = 100;

        /// <summary> RunAsコマンド(Elevation権限起動) </summary>
        public const string RUNADMIN = "RunAs";

        /// <summary> 仮想入出力ドライブのレジストリパス </summary>
        public const string VirtualDriveRegPath = "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\DOS Devices";

        /// <summary> 仮想入出力ドライブの修飾子 </summary>
        public const string VirtualDrivePrefix = "\\??\\";

        /// <summary> CADSUPER Worksのレジストリパス </summary>
        public const string CSWRegPath = "SOFTWARE\\CADSUPERWorks";

        /// <summary> CADSUPER Worksのインストール先レジストリ値名 </summary>
        public const string CSWInstallDir = "InstallDir";

        /// <summary> 'やエスケープ文字 </summary>
        public const string SQLITE_ESCAPE_CHAR = "$";

        /// <summary> プロパティ追加  </summary>
        public const string KEYSUFFIX_PROPERTY = "prop";

        /// <summary> ディレクトリ追加  </summary>
        public const string KEYSUFFIX_DIRECTORY = "dir";

        /// <summary> 日付 </summary>
        public const string KEYSUFFIX_DATE = "date";

        /// <summary> グループ </summary>
        public const string KEYSUFFIX_GROUP = "group";

        /// <summary> SearchManagerの初期ウィンドウサイズ幅 </summary>
        public const double SearchWidth = 850;

        /// <summary> SearchManagerの初期ウィンドウサイズ高さ </summary>
        public const double SearchHeight = 400;

        /// <summary> SearchManagerの初期カラム(ファイル名,タイプ,サイズ,JOB,部番,更新者,更新日) </summary>
        public const double DefaultColumnWidth = 150.0;

        /// <summary> CSWを利用する際の初期カラム(ファイル名,タイプ,サイズ,記号名,図名,寸法数,部品数,バージョン数 </summary>
        public const int DefaultColumnWidthForSW = 100;

        /// <summary> GetFileIconsのImageList_GetImageインデックス </summary>
        public const int ExtraLargeViewSize = 256;
        /// <summary> GetFileIconsのImageList_GetImageインデックス </summary>
        public const int LargeViewSize = 96;
        /// <summary> GetFileIconsのImageList_GetImageインデックス </summary>
        public const int MediumViewSize = 48;
        /// <summary> GetFileIconsのImageList_GetImageインデックス </summary>
        public const int SmallViewSize = 16;

        /// <summary> GetFileIconsのExtractThumbnailインデックス </summary>
        public const int ExtraLargeImageSize = 1024;
        /// <summary> GetFileIconsのExtractThumbnailインデックス </summary>
        public const int LargeImageSize = 192;
        /// <summary> GetFileIconsのExtractThumbnailインデックス </summary>
        public const int MediumImageSize = 96;

        /// <summary> インストール先フォルダ </summary>
        public static string InstallDir
        {
            // Nothing is cached, so each read queries the assembly location again; a failure is
            // logged and turned into null instead of reaching the caller.
            get
            {
                try
                {
                    // GetExecutingAssembly returns the assembly containing this code, so the
                    // result follows where this library's file sits, which need not be the folder
                    // of the process's starting executable.
                    return PathIO.GetParentPath(Assembly.GetExecutingAssembly().Location);
                }
                catch (Exception ex)
                {
                    // ToString logs the full exception text including its stack trace, not just
                    // the message.
                    Log.WriteLine(ex.ToString());
                    // Failure is signalled with null here, not string.Empty, and Manual passes
                    // this value on without testing it.
                    return null;
                }
            }
        }

        /// <summary> 共有ドキュメントのフォルダパス </summary>
        public static string ZallevelCommonDocument
        {
            // Like InstallDir, this is recomputed on every read and touches nothing on disk; it
            // only builds a path.
            get
            {
                try
                {
                    // CommonDocuments is the machine-wide shared documents folder, so every file
                    // path built on this folder is shared by all users of the computer; a fixed
                    // two-level subfolder is appended.
                    return PathIO.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "ZALLEVEL\\SearchManager2");
                }
                catch (Exception ex)
                {
                    // Logged through Log, as in most getters here; only TreeXMLFile and
                    // VirtualDriveXMLFile use Trace instead.
                    Log.WriteLine(ex.ToString());
                    // Null on failure; the file-path getters that read this property test it with
                    // IsNullOrEmpty, so they return string.Empty rather than building a path from
                    // null.
                    return null;
                }
            }
        }

        /// <summary> ローカルアプリデータのフォルダパス </summary>
        public static string ZallevelLocalAppData
        {
            // This getter does not create the folder it returns; creation is left to the file-path
            // getters that use it.
            get
            {
                try
                {
                    // LocalApplicationData is per user, so everything under this folder is private
                    // to the signed-in user; the same subfolder name is appended as for the shared
                    // folder.
                    return PathIO.CombinePath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZALLEVEL\\SearchManager2");
                }
                catch (Exception ex)
                {
                    // Returns null on failure, the same as ZallevelCommonDocument.
                    Log.WriteLine(ex.ToString());
                    return null;
                }
            }
        }

        /// <summary> 共有ドキュメントの検索条件ファイルパス </summary>
        public static string TreeXMLFile
        {
            // Reading this property may create the folder on disk. Despite the summary, the file
            // is per user and sits under ZallevelLocalAppData, not under the shared documents
            // folder.
            get
            {
                // The whole body sits in the try, so even a failure while creating the folder is
                // caught and reported as an empty result.
                try
                {
                    // The base-folder getter has already logged its own failure, so a null here is
                    // not logged a second time.
                    string folder = Const.ZallevelLocalAppData;
                    // Covers both the null failure value of ZallevelLocalAppData and an empty
                    // path; either way no directory is created and the caller gets string.Empty.
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // Called on every read without an existence check, unlike the getters further
                    // down, which call ExistsFolder first.
                    PathIO.CreateDirectory(folder);
                    // Only the folder is made sure of; the config file itself is neither created
                    // nor checked, so the returned path may name a file that does not exist yet.
                    return PathIO.CombinePath(folder, "TreeSearchConditions.config");
                }
                catch (Exception ex)
                {
                    // Goes to Trace listeners rather than the application log that the other
                    // getters write to.
                    Trace.WriteLine(ex.ToString());
                    // Never null: a failure anywhere in the body becomes string.Empty, the same
                    // value as the missing-folder case above.
                    return string.Empty;
                }
            }
        }

        /// <summary> 共有ドキュメントの検索条件ファイルパス </summary>
        public static string VirtualDriveXMLFile
        {
            // Per user under ZallevelLocalAppData, like TreeXMLFile, even though the summary says
            // shared documents.
            get
            {
                // Same shape as TreeXMLFile, so both config files always end up in the same
                // per-user folder.
                try
                {
                    // Per-user base folder; null here means the base lookup failed and has already
                    // been logged.
                    string folder = Const.ZallevelLocalAppData;
                    // Stops before any disk access, so a failed base lookup never results in a
                    // directory being created at a relative path.
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // Created unconditionally on each read, as in TreeXMLFile.
                    PathIO.CreateDirectory(folder);
                    // The result is the per-user folder joined with VirtualDrives.config; whether
                    // that file exists is left to whoever reads or writes it.
                    return PathIO.CombinePath(folder, @"VirtualDrives.config");
                }
                catch (Exception ex)
                {
                    // Traced rather than logged, matching TreeXMLFile and no other getter.
                    Trace.WriteLine(ex.ToString());
                    // Callers can rely on a non-null string and test for emptiness only.
                    return string.Empty;
                }
            }
        }

        /// <summary> ローカル履歴DBパス </summary>
        public static string HistoryDatabase
        {
            // Part of the getter group that checks ExistsFolder before calling CreateDirectory, so
            // a read after the first one does no creation work.
            get
            {
                try
                {
                    // Shared base folder, so one history database serves all users of the machine.
                    string folder = Const.ZallevelCommonDocument;
                    // An empty or null base means no usable location; string.Empty is returned
                    // without touching the disk.
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // The existence check and the creation are separate calls, so another process
                    // may create the folder in between; any exception from either call lands in
                    // the catch below.
                    if (!PathIO.ExistsFolder(folder))
                    {
                        PathIO.CreateDirectory(folder);
                    }

                    // Only the path is produced; opening or creating the database file is left to
                    // the caller.
                    return PathIO.CombinePath(folder, "LocalHistory.db");
                }
                catch (Exception ex)
                {
                    // Logged to the application log with full exception text.
                    Log.WriteLine(ex.ToString());
                    // Returns string.Empty, the same value as the guard above, so callers need
                    // only one check for both kinds of failure.
                    return string.Empty;
                }
            }
        }

        /// <summary> ローカルインデックスDBパス </summary>
        public static string IndexDatabasePath
        {
            // Same check-then-create pattern as HistoryDatabase.
            get
            {
                try
                {
                    // Shared base folder, the same one HistoryDatabase uses, so the two database
                    // files sit side by side.
                    string folder = Const.ZallevelCommonDocument;
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // The folder is created only when it is missing.
                    if (!PathIO.ExistsFolder(folder))
                    {
                        PathIO.CreateDirectory(folder);
                    }

                    // The index database file name is appended; the file is not opened here.
                    return PathIO.CombinePath(folder, "LocalIndex.db");
                }
                catch (Exception ex)
                {
                    // Any failure, including one from folder creation, is logged and not rethrown.
                    Log.WriteLine(ex.ToString());
                    // An empty string tells the caller that no index database path is available.
                    return string.Empty;
                }
            }
        }

        /// <summary> SolidWorksShellExテンプレートファイルパス </summary>
        public static string SolidWorksPropDescPath
        {
            // Same check-then-create pattern; the result points into the shared folder.
            get
            {
                try
                {
                    // Shared base folder, so every user on the machine resolves to the same
                    // template file.
                    string folder = Const.ZallevelCommonDocument;
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // The folder is created if missing, but the template file itself is not
                    // written here.
                    if (!PathIO.ExistsFolder(folder))
                    {
                        PathIO.CreateDirectory(folder);
                    }

                    // The .propdesc file name is appended to the shared folder.
                    return PathIO.CombinePath(folder, "TLSWShellEx.propdesc");
                }
                catch (Exception ex)
                {
                    // The failure is logged and reported to the caller only through the empty
                    // return value.
                    Log.WriteLine(ex.ToString());
                    // string.Empty is returned on any failure, never null.
                    return string.Empty;
                }
            }
        }

        /// <summary> SolidWorksキャッシュDBパス </summary>
        public static string CacheDatabase
        {
            // The only database path built on the per-user folder instead of the shared one.
            get
            {
                try
                {
                    // Per-user base folder, so each user gets a separate cache file, unlike the
                    // history and index databases, which use the shared folder.
                    string folder = Const.ZallevelLocalAppData;
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // The per-user folder is created on first use if it is missing.
                    if (!PathIO.ExistsFolder(folder))
                    {
                        PathIO.CreateDirectory(folder);
                    }

                    // Joined with FileCache.db; the file's existence is not checked.
                    return PathIO.CombinePath(folder, "FileCache.db");
                }
                catch (Exception ex)
                {
                    // Logged like the other check-then-create getters.
                    Log.WriteLine(ex.ToString());
                    // An empty string means the cache location could not be determined.
                    return string.Empty;
                }
            }
        }

        /// <summary> システムパス </summary>
        public static string SystemSetting
        {
            // Shared base folder: the settings file at this path is the same for all users, in
            // contrast with UserSetting.
            get
            {
                try
                {
                    // Reads the machine-wide base folder, which has already logged any lookup
                    // failure of its own.
                    string folder = Const.ZallevelCommonDocument;
                    // A missing base folder gives string.Empty with no disk access.
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // The shared folder is created if it is missing; whether that succeeds under
                    // the current account's rights is reported only through the catch below.
                    if (!PathIO.ExistsFolder(folder))
                    {
                        PathIO.CreateDirectory(folder);
                    }

                    // The file name is appended exactly as written; nothing checks that the file
                    // exists.
                    return PathIO.CombinePath(folder, "SytemSetting.config");
                }
                catch (Exception ex)
                {
                    // Logged with the full exception text.
                    Log.WriteLine(ex.ToString());
                    // string.Empty on failure.
                    return string.Empty;
                }
            }
        }

        /// <summary> ユーザー設定 </summary>
        public static string UserSetting
        {
            // The per-user counterpart of SystemSetting; both files use the same name pattern but
            // sit in different base folders.
            get
            {
                try
                {
                    // Per-user base folder, so each signed-in user has their own settings file.
                    string folder = Const.ZallevelLocalAppData;
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // The folder is created on first read if it is missing.
                    if (!PathIO.ExistsFolder(folder))
                    {
                        PathIO.CreateDirectory(folder);
                    }

                    // Only the path is built; UserSetting.config is not created here.
                    return PathIO.CombinePath(folder, "UserSetting.config");
                }
                catch (Exception ex)
                {
                    // Any failure is logged rather than thrown.
                    Log.WriteLine(ex.ToString());
                    // Returns string.Empty on failure.
                    return string.Empty;
                }
            }
        }

        /// <summary> 表示カラムパス </summary>
        public static string ColumnHeadersPath
        {
            // Per-user, like UserSetting, so column layouts are kept separately for each user.
            get
            {
                try
                {
                    // Per-user base folder; a null here is already logged.
                    string folder = Const.ZallevelLocalAppData;
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // The folder is created if it is missing.
                    if (!PathIO.ExistsFolder(folder))
                    {
                        PathIO.CreateDirectory(folder);
                    }

                    // The returned path ends in ColumnHeaders.config inside the per-user folder.
                    return PathIO.CombinePath(folder, "ColumnHeaders.config");
                }
                catch (Exception ex)
                {
                    // Logged with the full exception text.
                    Log.WriteLine(ex.ToString());
                    // Empty, never null, on failure.
                    return string.Empty;
                }
            }
        }

        /// <summary> プロパティ設定 </summary>
        public static string PropertySetting
        {
            // Shared base folder, so property settings apply to every user of the machine.
            get
            {
                try
                {
                    // Machine-wide base folder, the same one SystemSetting uses.
                    string folder = Const.ZallevelCommonDocument;
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // The shared folder is created on first use if it is missing.
                    if (!PathIO.ExistsFolder(folder))
                    {
                        PathIO.CreateDirectory(folder);
                    }

                    // PropertySetting.config is appended; its contents are handled elsewhere.
                    return PathIO.CombinePath(folder, "PropertySetting.config");
                }
                catch (Exception ex)
                {
                    // The failure is logged and then swallowed.
                    Log.WriteLine(ex.ToString());
                    // Callers receive string.Empty when the path cannot be built.
                    return string.Empty;
                }
            }
        }

        /// <summary> ドッカー設定 </summary>
        public static string AvalonDock
        {
            // Per-user layout file; the property name and the file name differ, so search for
            // HistoryDock.config to find where it is read and written.
            get
            {
                try
                {
                    // Per-user base folder, so each user keeps their own layout.
                    string folder = Const.ZallevelLocalAppData;
                    if (String.IsNullOrEmpty(folder))
                        return string.Empty;

                    // The folder is created on first read if it is missing.
                    if (!PathIO.ExistsFolder(folder))
                    {
                        PathIO.CreateDirectory(folder);
                    }

                    // The file name HistoryDock.config is appended to the per-user folder.
                    return PathIO.CombinePath(folder, "HistoryDock.config");
                }
                catch (Exception ex)
                {
                    // Logged like the other per-user getters.
                    Log.WriteLine(ex.ToString());
                    // string.Empty on failure.
                    return string.Empty;
                }
            }
        }

        //----------------------------------------------------------
        // Rev.03マニュアルファイルのパス
        /// <summary> Rev.03 マニュアルファイル </summary>
        public static string Manual
        {
            // Nothing is created on disk here: the path points into the install folder and may
            // name a file that is absent.
            get
            {
                try
                {
                    // InstallDir can be null after its own failure; whatever CombinePath does with
                    // that, any exception it throws is caught below.
                    return PathIO.CombinePath(InstallDir, "SearchManagerManual.pdf");
                }
                catch (Exception ex)
                {
                    // Logged with the full exception text.
                    Log.WriteLine(ex.ToString());
                    // Returns string.Empty on failure, while InstallDir returns null for the same
                    // kind of failure.
                    return string.Empty;
                }
            }
        }

        /// <summary> プロセス横断のDispatcher </summary>
        public static Dispatcher Dispatcher = Dispatcher.CurrentDispatcher;

        //-------------------------------------------------
        // GUID

        /// <summary> 標準プロパティ(SummaryInformation) </summary>
        public static readonly Guid FMTID_SummaryInformation
            = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");

        /// <summary> ユーザー定義プロパティ(UserDefinedProperties) </summary>
        public static readonly Guid FMTID_UserDefinedProperties
            = new Guid("D5CDD505-2E9C-101B-9397-08002B2CF9AE");

        //-------------------------
        // リソース

        /// <summary> 共通結果ファイル </summary>
        public static readonly String MUTEX_RESULTS = PathIO.CombinePath(Path.GetTempPath(), "TLMutexResults.xml");

        /// <summary> プログレスバー緑 </summary>
        public static SolidColorBrush ProgressGreen   // #FF06b025
            = new SolidColorBrush(Color.FromRgb(6, 176, 37));

        /// <summary> プログレスバー青 </summary>
        public static SolidColorBrush ProgressBlue    // #FF0625b0
            = new SolidColorBrush(Color.FromRgb(6, 37, 176));

        /// <summary> プログレスバー紫 </summary>
        public static SolidColorBrush ProgressPurple  // #FF5b166b
            = new SolidColorBrush(Color.FromRgb(91, 22, 107));

        /// <summary> プログレスバー赤 </summary>
        public static SolidColorBrush ProgressRed     // #FFb00625
            = new SolidColorBrush(Color.FromRgb(176, 6, 37));

        /// <summary> プログレスバー薄青 </summary>
        public static SolidColorBrush ProgressLightBlue   // #FFb9d6e4
            = new SolidColorBrush(Color.FromRgb(185, 214, 228));

        /// <summary> 履歴画面幅 </summary>
        public static Double HistoryWidth = 1000;

        /// <summary> 履歴画面高さ </summary>
        public static Double HistoryHeight = 800;

        /// <summary> 排他実行状況の監視モニター画面 幅 </summary>
        public static Double MutexWidth = 800;

        /// <summary> 排他実行状況の監視モニター画面 高さ </summary>
        public static Double MutexHeight = 600;

        /// <summary> リソース </summary>
        public static class Resource
        {
            /// <summary> ファイルアイコン=f(ファイルタイプ) </summary>
            public static BitmapSource[] FileIcons =
            {
                Utility.GetDefaultImage("generic_document", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("generic_document", Const.ExtraLargeViewSize.ToString()),
                Utility.GetDefaultImage("generic_document", Const.LargeViewSize.ToString()),
                Utility.GetDefaultImage("generic_document", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("generic_document", Const.SmallViewSize.ToString()),
                Utility.GetDefaultImage("generic_document", Const.SmallViewSize.ToString()),
            };

            /// <summary> フォルダアイコン=f(ファイルタイプ) </summary>
            public static BitmapSource[] FolderIcons =
            {
                Utility.GetDefaultImage("generic_folder", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("generic_folder", Const.ExtraLargeViewSize.ToString()),
                Utility.GetDefaultImage("generic_folder", Const.LargeViewSize.ToString()),
                Utility.GetDefaultImage("generic_folder", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("generic_folder", Const.SmallViewSize.ToString()),
                Utility.GetDefaultImage("generic_folder", Const.SmallViewSize.ToString()),
            };

            /// <summary> FileIconへの重ね表示用 チェックアウト </summary>
            public static BitmapSource[] OverlayCheckouts =
            {
                Utility.GetDefaultImage("checkoutoverlay", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("checkoutoverlay", Const.ExtraLargeViewSize.ToString()),
                Utility.GetDefaultImage("checkoutoverlay", Const.LargeViewSize.ToString()),
                Utility.GetDefaultImage("checkoutoverlay", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("checkoutoverlay", Const.SmallViewSize.ToString()),
                Utility.GetDefaultImage("checkoutoverlay", Const.SmallViewSize.ToString()),
            };

            /// <summary> FileIconへの重ね表示用 他ノードによるチェックアウト </summary>
            public static BitmapSource[] OverlayOtherCheckouts =
            {
                Utility.GetDefaultImage("othercheckoutoverlay", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("othercheckoutoverlay", Const.ExtraLargeViewSize.ToString()),
                Utility.GetDefaultImage("othercheckoutoverlay", Const.LargeViewSize.ToString()),
                Utility.GetDefaultImage("othercheckoutoverlay", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("othercheckoutoverlay", Const.SmallViewSize.ToString()),
                Utility.GetDefaultImage("othercheckoutoverlay", Const.SmallViewSize.ToString()),
            };

            /// <summary> FileIconへの重ね表示用 警告 </summary>
            public static BitmapSource[] OverlayWarnings =
            {
                Utility.GetDefaultImage("warning", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("warning", Const.ExtraLargeViewSize.ToString()),
                Utility.GetDefaultImage("warning", Const.LargeViewSize.ToString()),
                Utility.GetDefaultImage("warning", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("warning", Const.SmallViewSize.ToString()),
                Utility.GetDefaultImage("warning", Const.SmallViewSize.ToString()),
            };

            /// <summary> FileIconへの重ね表示用 プラス </summary>
            public static BitmapSource[] OverlayPluses =
            {
                Utility.GetDefaultImage("plus", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("plus", Const.ExtraLargeViewSize.ToString()),
                Utility.GetDefaultImage("plus", Const.LargeViewSize.ToString()),
                Utility.GetDefaultImage("plus", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("plus", Const.SmallViewSize.ToString()),
                Utility.GetDefaultImage("plus", Const.SmallViewSize.ToString()),
            };

            /// <summary> FileIconへの重ね表示用 リフレッシュ </summary>
            public static BitmapSource[] OverlayRefreshs =
            {
                Utility.GetDefaultImage("refresh", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("refresh", Const.ExtraLargeViewSize.ToString()),
                Utility.GetDefaultImage("refresh", Const.LargeViewSize.ToString()),
                Utility.GetDefaultImage("refresh", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("refresh", Const.SmallViewSize.ToString()),
                Utility.GetDefaultImage("refresh", Const.SmallViewSize.ToString()),
            };

            /// <summary> FileIconへの重ね表示用 読み取り専用 </summary>
            public static BitmapSource[] OverlayReadonlys =
            {
                Utility.GetDefaultImage("readonly", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("readonly", Const.ExtraLargeViewSize.ToString()),
                Utility.GetDefaultImage("readonly", Const.LargeViewSize.ToString()),
                Utility.GetDefaultImage("readonly", Const.MediumViewSize.ToString()),
                Utility.GetDefaultImage("readonly", Const.SmallViewSize.ToString()),
                Utility.GetDefaultImage("readonly", Const.SmallViewSize.ToString()),
            };

            //--------------------------------
            // SM2で使うもの

            /// <summary> ルートアイテムのアイコン </summary>
            public static BitmapSource RootIcon
                = Utility.CreateBitmapSource(new Uri("pack://application:,,,/VelvaNia;component/Resource/16/networkfolder.png", UriKind.Absolute));

            /// <summary> リサイクルビンのアイコン </summary>
            public static BitmapSource RecycleIcon
                = Utility.CreateBitmapSource(new Uri("pack://application:,,,/VelvaNia;component/Resource/16/recycle.png", UriKind.Absolute));

            /// <summary> ローカルディスクのアイコン </summary>
            public static BitmapSource LocalDriveIcon
                = Utility.CreateBitmapSource(new Uri("pack://application:,,,/VelvaNia;component/Resource/16/localdrive.png", UriKind.Absolute));

            /// <summary> ネットワークドライブのアイコン </summary>
            public static BitmapSource NetworkDriveIcon
                = Utility.CreateBitmapSource(new Uri("pack://application:,,,/VelvaNia;component/Resource/16/networkdrive.png", UriKind.Absolute));

            /// <summary> フォルダアイコン </summary>
            public static BitmapSource FolderIcon
                = Utility.CreateBitmapSource(new Uri("pack://application:,,,/VelvaNia;component/Resource/16/generic_folder.png", UriKind.Absolute));
        }

        /// <summary>
        /// グリッドサイズ
        /// </summary>
        public static class GridSize
        {
            /// <summary> スタック共通の列幅 </summary>
            public const double StackColumnSize = 120;

            /// <summary> スタック共通の行高さ </summary>
            public const double RowSize = 60;

            /// <summary> 図面スケール欄の幅 </summary>
            public const double DrawingColumnSize = 80;

            /// <summary> 線幅 </summary>
            public const double LineSpan = 20;
        }

        /// <summary>
        /// String keys for item properties. The System.* entries are canonical names in the Windows
        /// property-system form, and the rest are custom names in the same dotted form. Because the
        /// values are const, they are copied into the calling assemblies when those assemblies are
        /// built.
        /// </summary>
        public static class Properties
        {
            /// <summary> ファイル名=System.ItemNameDisplay,name:System.ItemNameDisplay  </summary>
            public const string FileName = "System.FileName";

            /// <summary> ファイル名=System.ItemUrl,name:System.ItemUrl,Zallevel.SearchManager.HistoryPath  </summary>
            public const string ItemUrl = "System.ItemUrl";

            /// <summary> ファイル名=System.ItemPathDisplay,name:System.ItemPathDisplay </summary>
            public const string ItemPathDisplay = "System.ItemPathDisplay";

            /// <summary> ファイル名=System.ItemFolderPathDisplay,name:System.ItemFolderPathDisplay </summary>
            public const string ItemFolderPathDisplay = "System.ItemFolderPathDisplay";

            /// <summary> ファイル名=System.DateModified,name:System.DateModified </summary>
            public const string DateModified = "System.DateModified";

            /// <summary> ファイル名=System.DateCreated,name:System.DateCreated </summary>
            public const string DateCreated = "System.DateCreated";

            /// <summary> ファイル名=System.Size,name:System.Size </summary>
            public const string Size = "System.Size";

            /// <summary> ファイル名=System.ItemTypeText,name:System.ItemTypeText </summary>
            public const string ItemTypeText = "System.ItemTypeText";

            /// <summary> ファイル名=System.Search.Contents,name:System.Search.Contents </summary>
            public const string SearchContents = "System.Search.Contents";

            /// <summary> ファイル名=System.Generic.String,name:System.Generic.String,Zallevel.SearchManager.Generic.String </summary>
            public const string GenericString = "System.Generic.String";

            /// <summary> ファイル名=System.Generic.Integer,name:System.Generic.Integer </summary>
            public const string GenericInteger = "System.Generic.Integer";

            /// <summary> ファイル名=System.Generic.FloatingPoint,name:System.Generic.FloatingPoint </summary>
            public const string GenericFloatingPoint = "System.Generic.FloatingPoint";

            /// <summary> ファイル名=System.Generic.DateTime,name:System.Generic.DateTime </summary>
            public const string GenericDateTime = "System.Generic.DateTime";

            /// <summary> ファイル名=Zallevel.SearchManager.AllText,name:Zallevel.SearchManager.AllText,Zallevel.SearchManager.Generic.AllText </summary>
            public const string AllText = "Zallevel.SearchManager.AllText";

            /// <summary> ファイル名=Zallevel.SearchManager.Exist,name:Zallevel.SearchManager.Exist </summary>
            public const string Exist = "Zallevel.SearchManager.Exist";

            /// <summary> ファイル名=Zallevel.SearchManager.MutexUser,name:Zallevel.SearchManager.MutexUser </summary>
            public const string MutexUser = "Zallevel.SearchManager.MutexUser";

            /// <summary> ファイル名=Zallevel.SearchManager.MutexComment,name:Zallevel.SearchManager.MutexComment </summary>
            public const string MutexComment = "Zallevel.SearchManager.MutexComment";

            /// <summary> ファイル名=Zallevel.SearchManager.MutexOverlay,name:Zallevel.SearchManager.MutexOverlay </summary>
            public const string MutexOverlay = "Zallevel.SearchManager.MutexOverlay";

            /// <summary> ファイル名=Zallevel.SearchManager.MutexStatus,name:Zallevel.SearchManager.MutexStatus </summary>
            public const string MutexStatus = "Zallevel.SearchManager.MutexStatus";

            /// <summary> ファイル名=Zallevel.SearchManager.Icon16,name:Zallevel.SearchManager.Icon16 </summary>
            public const string Icon16 = "Zallevel.SearchManager.Icon16";
            /// <summary> ファイル名=Zallevel.SearchManager.Icon48,name:Zallevel.SearchManager.Icon48 </summary>
            public const string Icon48 = "Zallevel.SearchManager.Icon48";
            /// <summary> ファイル名=Zallevel.SearchManager.Icon96,name:Zallevel.SearchManager.Icon96 </summary>
            public const string Icon96 = "Zallevel.SearchManager.Icon96";
            /// <summary> ファイル名=Zallevel.SearchManager.Icon256,name:Zallevel.SearchManager.Icon256 </summary>
            public const string Icon256 = "Zallevel.SearchManager.Icon256";


            /// <summary> 共通部品Prop </summary>
            public const string UserDefinePrefix = "Zallevel.SearchManager.SolidWorks";
            /// <summary> 図記号(文字要素) </summary>
            public const string CADSUPERCharElement = "Zallevel.CadsuperFx2.CharElement";
            /// <summary> 寸法数 </summary>
            public const string CADSUPERDimElement = "Zallevel.CadsuperFx2.DimElement";
            /// <summary>部品名 </summary>
            public const string CADSUPERPartsName = "Zallevel.CadsuperFx2.PartsName";

        }

        /// <summary>
        /// 特殊フォルダハッシュキー
        /// </summary>
        public static class SpecialFolderKey
        {
            /// <summary> POSIX名称=' MyComputerFolder' </summary>
            public const string Computer = "{20D04FE0-3AEA-1069-A2D8-08002B30309D}";

            /// <summary> POSIX名称='NetworkPlacesFolder' </summary>
            public const string NetWork = "{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}";
        }

    }
}
