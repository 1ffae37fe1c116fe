/*
 * Holds the user settings in three places. UserSettingData is a struct of plain fields whose
 * Initialize fills in defaults, and its computed screen property is kept out of XML serialization.
 * ColomnHeadersSettingData builds a six-entry default column header table. RegSettingData reads
 * and writes single values under one key in HKEY_CURRENT_USER, always as registry strings that the
 * private GetValue overloads parse back, so a missing, empty or unparsable value falls back to
 * null or a fixed default. The registry keys for search window geometry depend on the alignment
 * flags through GetSizeName.
 */
using System;
using System.Windows.Media;
using System.Xml.Serialization;
using ObmeLix.Common;
using System.Windows.Forms;

namespace ObmeLix.Setting
{
    /// <summary>
    /// ユーザー設定データ構造体(普通の人向け)
    /// </summary>
    public struct UserSettingData
    {
        /// <summary>
        /// バージョン情報
        /// </summary>
        public String Version;

        /// <summary>
        /// 検索エリア幅
        /// </summary>
        public Double SearchWidth;

        /// <summary>
        /// 検索エリア高さ
        /// </summary>
        public Double SearchHeight;

        /// <summary>
        /// 表示までのミリ秒
        /// </summary>
        public Int32 ShowMilliSecond;

        /// <summary>
        /// 非表示までのミリ秒
        /// </summary>
        public Int32 HideMilliSecond;

        /// <summary>
        /// 非アクティブで自動で非表示にするかのフラグ
        /// </summary>
        public Boolean IsSearchAutoHide;

        /// <summary>
        /// ウィンドウをクリックしたか判定するフラグ
        /// </summary>
        public Boolean IsSearchBoxClick;

        /// <summary>
        /// 前回表示した画面インデックス
        /// </summary>
        public int SearchWindowScreenIndex;

        /// <summary>
        /// Left out of XML serialization because it is computed from the live screen list. The
        /// getter clamps SearchWindowScreenIndex to the last available screen and writes the
        /// clamped value back: with index 2 and two monitors, Math.Min(2, 1) gives 1. Only the
        /// upper bound is clamped, so the index must not be negative. Because this is a struct, the
        /// write-back lands in whichever copy the property was read from.
        /// </summary>
        [XmlIgnore]
        public Screen SearchWindowScreen
        {
            get
            {
                // AllScreens is read on every access, so a monitor removed since the index was
                // saved is caught by the clamp on the next read.
                var screens = Screen.AllScreens;
                SearchWindowScreenIndex = Math.Min(SearchWindowScreenIndex, screens.Length - 1);
                return screens[SearchWindowScreenIndex];
            }
        }

        /// <summary>
        /// 検索ウィンドウを左寄せで開くかどうかのフラグ
        /// </summary>
        public Boolean LeftSearchWindow;

        /// <summary>
        /// 画面端クリックで検索ウィンドウを起動するかのフラグ
        /// </summary>
        public Boolean IsScreenCornerClick;

        /// <summary>
        /// 検索ウィンドウの不透明度
        /// </summary>
        public Double SearchWindowOpacity;

        /// <summary>
        /// 表示するカラム項目の名前LIST
        /// </summary>
        public String[] CanonicalPropertyNameList;

        /// <summary>
        /// 直近の検索テキスト
        /// </summary>
        public String[] SearchTextList;

        /// <summary>
        /// 履歴機能 選択色
        /// </summary>
        public Color HistorySelectColor;

        /// <summary>
        /// 履歴機能 マウスオーバー色
        /// </summary>
        public Color HistoryMouseOverColor;

        /// <summary>
        /// 履歴機能 Branch色
        /// </summary>
        public Color HistoryBranchColor;

        /// <summary>
        /// 履歴機能 ハイライト色
        /// </summary>
        public Color HistoryHighlightColor;

        /// <summary>
        /// 選択同期 true : 有効 false : 無効
        /// </summary>
        public bool HistorySyncSelect;

        /// <summary>
        /// 履歴更新回数
        /// </summary>
        public int HistoryTotalCompareCount;

        /// <summary>
        /// 履歴コメント最大文字列
        /// </summary>
        public int HistoryCompareTextCount;

        /// <summary>
        /// 履歴コメント表示
        /// </summary>
        public bool HistoryShowCompare;

        /// <summary>
        /// 履歴比較の削除色
        /// </summary>
        public Color HistoryCompareDeleteColor;

        /// <summary>
        /// 履歴比較の追加色
        /// </summary>
        public Color HistoryCompareAddColor;

        /// <summary>
        /// 比較アプリ種別(0:standard 1:user)
        /// </summary>
        public int HistoryCompareApp;

        /// <summary>
        /// 比較アプリファイルパス
        /// </summary>
        public string HistoryCompareAppPath;

        /// <summary>
        /// 履歴検索ハイライト文字色
        /// </summary>
        public Color HistorySearchHighlightColor;

        /// <summary>
        /// 履歴検索ハイライト背景色
        /// </summary>
        public Color HistorySearchHighlightBGColor;

        /// <summary>
        /// 検索用文字の文字列の参照範囲
        /// </summary>
        public int HistorySearchCharCount;

        /// <summary>
        /// 履歴ブランチ表示
        /// </summary>
        public bool HistoryShowBranch;

        /// <summary>
        /// ミューテックス履歴機能 選択色
        /// </summary>
        public Color MutexHistorySelectColor;

        /// <summary>
        /// ミューテックス履歴機能 マウスオーバー色
        /// </summary>
        public Color MutexHistoryMouseOverColor;

        /// <summary>
        /// ミューテックス選択同期
        /// </summary>
        public bool MutexHistorySyncSelect;

        /// <summary>
        /// ミューテックス履歴更新回数
        /// </summary>
        public int MutexHistoryTotalCompareCount;

        /// <summary>
        /// ミューテックス履歴コメント最大文字列
        /// </summary>
        public int MutexHistoryCompareTextCount;

        /// <summary>
        /// ミューテックス履歴コメント表示
        /// </summary>
        public bool MutexHistoryShowCompare;

        /// <summary>
        /// ミューテックス履歴比較の削除色
        /// </summary>
        public Color MutexHistoryCompareDeleteColor;

        /// <summary>
        /// ミューテックス履歴比較の追加色
        /// </summary>
        public Color MutexHistoryCompareAddColor;

        /// <summary>
        /// ミューテックス比較アプリ種別(0:standard 1:user)
        /// </summary>
        public int MutexHistoryCompareApp;

        /// <summary>
        /// ミューテックス比較アプリファイルパス
        /// </summary>
        public string MutexHistoryCompareAppPath;

        /// <summary>
        /// ミューテックス履歴検索ハイライト文字色
        /// </summary>
        public Color MutexHistorySearchHighlightColor;

        /// <summary>
        /// ミューテックス履歴検索ハイライト背景色
        /// </summary>
        public Color MutexHistorySearchHighlightBGColor;

        /// <summary>
        /// ミューテックス検索用文字の文字列の参照範囲
        /// </summary>
        public int MutexHistorySearchCharCount;

        /// <summary>
        /// 参照ファイル格納フォルダをExplorerで開くか
        /// </summary>
        public bool MutexWithRef;

        /// <summary>
        /// チェックアウト時に編集中ファイルの存在を確認する
        /// </summary>
        public bool MutexCheckUsed;

        /// <summary>
        /// エクスプローラでのリネーム後にExplorerを開くか
        /// </summary>
        public bool OpenExplorerForRename;

        /// <summary>
        /// エクスプローラでの移動後にExplorerを開くか
        /// </summary>
        public bool OpenExplorerForMove;

        /// <summary>
        /// ダブルクリック時の動作
        /// </summary>
        public DoubleClickAction DoubleClick_Action;

        /// <summary>
        /// ロック＆管理情報Unknown時強制処理を許可するか
        /// </summary>
        public bool MutexForceCommand;

        /// <summary>
        /// MSOffice比較アプリ種別(0:standard 1:user)
        /// </summary>
        public int MSOfficeCompareApp;

        /// <summary>
        /// MSOffice比較アプリファイルパス
        /// </summary>
        public string MSOfficeCompareAppPath;

        /// <summary>
        /// SolidWorks最終更新日時を維持するか
        /// </summary>
        public bool SolidWorksKeepLastModified;

        /// <summary>
        /// SolidWorksチェックアウト時に自動でコンフィギュレーションの切り替えを行うか
        /// </summary>
        public bool SolidWorksAutoCheckout;

        /// <summary>
        /// SolidWorksチェックイン時に自動でコンフィギュレーションの切り替えを行うか
        /// </summary>
        public bool SolidWorksAutoCheckin;

        /// <summary>
        /// アイコン超大サイズ
        /// </summary>
        public int ExtraLargeIconSize;

        /// <summary>
        /// アイコン大サイズ
        /// </summary>
        public int LargeIconSize;

        /// <summary>
        /// アイコン中サイズ
        /// </summary>
        public int MediumIconSize;

        /// <summary>
        /// ユーザー設定初期化メソッド
        /// </summary>
        /// <param name="data">初期化したいユーザー設定データ</param>
        public static void Initialize(ref UserSettingData data)
        {
            // Overwrites every field except SearchTextList, which keeps its earlier value (null
            // for a new struct). Version comes from the running application, so freshly
            // initialized settings carry the current version.
            data.Version = ObmeLix.Common.Utility.ApplicationVersion;
            // By default the search area is 850 by 850, with a 100 ms show delay and a 250 ms hide
            // delay.
            data.SearchWidth = 850;
            data.SearchHeight = 850;
            data.ShowMilliSecond = 100;
            data.HideMilliSecond = 250;
            data.IsSearchAutoHide = false;
            data.IsSearchBoxClick = false;
            // Each call allocates a new array, so separate Initialize calls do not share one
            // column list.
            data.CanonicalPropertyNameList = new String[5] {
                "System.FileName",
                "System.DateModified",
                "System.DateCreated",
                "System.ItemTypeText",
                "Zallevel.CadsuperFx2.CharElement"};
            // Index 0 selects the first entry of Screen.AllScreens.
            data.SearchWindowScreenIndex = 0;

            data.LeftSearchWindow = false;
            data.IsScreenCornerClick = true;
            data.SearchWindowOpacity = 0.90;

            // The WPF ColorConverter parses these colors from names or hex strings. A six-digit
            // hex string gets full alpha, so "#ECF4FD" and "#FFECF4FD" give the same color, and
            // the selection and mouse-over defaults are identical.
            data.HistorySelectColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#ECF4FD");
            data.HistoryMouseOverColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFECF4FD");
            data.HistoryBranchColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("Black");
            data.HistoryHighlightColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("Red");
            data.HistorySyncSelect = true;
            data.HistoryTotalCompareCount = 25;
            data.HistoryCompareTextCount = 10;
            data.HistoryShowCompare = true;
            data.HistoryCompareAddColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("LightGreen");
            data.HistoryCompareDeleteColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("LightPink");
            // Stored as the enum's numeric value in an int field, so comparing it with ExtAppType
            // needs a cast back.
            data.HistoryCompareApp = (int)ExtAppType.eStandard;
            data.HistoryCompareAppPath = string.Empty;
            data.HistorySearchHighlightColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("Red");
            data.HistorySearchHighlightBGColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("Khaki");
            data.HistorySearchCharCount = 10;
            data.HistoryShowBranch = true;

            // The mutex history defaults repeat the history values above. The mutex set has no
            // branch color, highlight color or show-branch setting.
            data.MutexHistorySelectColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#ECF4FD");
            data.MutexHistoryMouseOverColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFECF4FD");
            data.MutexHistorySyncSelect = true;
            data.MutexHistoryTotalCompareCount = 25;
            data.MutexHistoryCompareTextCount = 10;
            data.MutexHistoryShowCompare = true;
            data.MutexHistoryCompareAddColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("LightGreen");
            data.MutexHistoryCompareDeleteColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("LightPink");
            data.MutexHistoryCompareApp = (int)ExtAppType.eStandard;
            data.MutexHistoryCompareAppPath = string.Empty;
            data.MutexHistorySearchHighlightColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("Red");
            data.MutexHistorySearchHighlightBGColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("Khaki");
            data.MutexHistorySearchCharCount = 10;

            // These struct fields are stored apart from the RegSettingData properties of the same
            // names and get their own defaults here.
            data.MutexWithRef = true;
            data.MutexCheckUsed = true;

            data.OpenExplorerForRename = true;
            data.OpenExplorerForMove = true;

            // Double-click defaults to the eDownLoad action, and forced commands start disabled.
            data.DoubleClick_Action = DoubleClickAction.eDownLoad;
            data.MutexForceCommand = false;

            data.MSOfficeCompareApp = (int)ExtAppType.eStandard;
            data.MSOfficeCompareAppPath = string.Empty;

            data.SolidWorksKeepLastModified = false;
            data.SolidWorksAutoCheckout = false;
            data.SolidWorksAutoCheckin = false;

            // Icon sizes come from Const, so changing those constants changes the defaults written
            // here.
            data.ExtraLargeIconSize = Const.ExtraLargeViewSize;
            data.LargeIconSize = Const.LargeViewSize;
            data.MediumIconSize = Const.MediumViewSize;
        }
    }

    /// <summary>
    /// Default column header table. After Initialize it holds integer keys 0 to 5.
    /// </summary>
    public struct ColomnHeadersSettingData
    {
        public ObmeLix.Common.DictionaryEx<Int32, ObmeLix.Common.ColumnHeaderInfo> DefalutHeaders;

        public static void Initialize(ref ColomnHeadersSettingData data)
        {
            // Replaces any existing dictionary, then adds keys 0 through 5. Each entry holds a
            // property name and the two default widths from Const, DefaultColumnWidth and
            // DefaultColumnWidthForSW.
            data.DefalutHeaders = new ObmeLix.Common.DictionaryEx<int, ObmeLix.Common.ColumnHeaderInfo>();

            data.DefalutHeaders.Add(0, new ObmeLix.Common.ColumnHeaderInfo(
                "System.FileName", Const.DefaultColumnWidth, Const.DefaultColumnWidthForSW));

            data.DefalutHeaders.Add(1, new ObmeLix.Common.ColumnHeaderInfo(
                "System.DateModified", Const.DefaultColumnWidth, Const.DefaultColumnWidthForSW));

            data.DefalutHeaders.Add(2, new ObmeLix.Common.ColumnHeaderInfo(
                "System.Size", Const.DefaultColumnWidth, Const.DefaultColumnWidthForSW));

            data.DefalutHeaders.Add(3, new ObmeLix.Common.ColumnHeaderInfo(
                "Zallevel.SearchManager.MutexUser", Const.DefaultColumnWidth, Const.DefaultColumnWidthForSW));

            data.DefalutHeaders.Add(4, new ObmeLix.Common.ColumnHeaderInfo(
                "Zallevel.SearchManager.MutexComment", Const.DefaultColumnWidth, Const.DefaultColumnWidthForSW));

            data.DefalutHeaders.Add(5, new ObmeLix.Common.ColumnHeaderInfo(
                "System.ItemFolderPathDisplay", Const.DefaultColumnWidth, Const.DefaultColumnWidthForSW));
        }

        /// <summary>
        /// データ構造体が空かどうかを判定するプロパティ
        /// </summary>
        public Boolean IsEmpty
        {
            get
            {
                // A struct that was never initialized has a null dictionary. The null-conditional
                // Count turns that into 0, so it counts as empty just like a dictionary with no
                // entries.
                return (DefalutHeaders?.Count ?? 0) == 0;
            }
        }
    }

    /// <summary>
    /// レジストリ管理設定データ静的クラス
    /// </summary>
    public static class RegSettingData
    {
        #region Double

        /// <summary>
        /// Historyの位置(X座標)
        /// </summary>
        public static Double? HistoryLeft
        {
            // Position and size properties share one pattern. The getter returns null when the
            // registry value is missing, empty or not a number, and the setter writes
            // value.ToString(). A null Double? becomes an empty string, which GetValue(string)
            // treats as missing, so writing null reads back as null. ToString and TryParse both
            // use the current culture, so stored numbers round-trip while the culture stays the
            // same.
            get
            {
                Double result;
                return GetValue("HistoryLeft", out result) ? result : new Double?();
            }
            set
            {
                // Registry.SetValue creates the key if it is missing and stores a string as
                // REG_SZ. The key path literal is repeated in every setter and in
                // GetValue(string), so all copies must match for reads to see writes.
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "HistoryLeft", value.ToString());
            }
        }

        /// <summary>
        /// Historyの位置(Y座標)
        /// </summary>
        public static Double? HistoryTop
        {
            get
            {
                Double result;
                return GetValue("HistoryTop", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "HistoryTop", value.ToString());
            }
        }

        /// <summary>
        /// Historyの幅
        /// </summary>
        public static Double? HistoryWidth
        {
            get
            {
                Double result;
                return GetValue("HistoryWidth", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "HistoryWidth", value.ToString());
            }
        }

        /// <summary>
        /// Historyの高さ
        /// </summary>
        public static Double? HistoryHeight
        {
            get
            {
                Double result;
                return GetValue("HistoryHeight", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "HistoryHeight", value.ToString());
            }
        }

        /// <summary>
        /// Mutexの状態
        /// </summary>
        public static System.Windows.WindowState? MutexState
        {
            get
            {
                Int32 result;
                // The stored integer is cast to WindowState without a range check. The setter goes
                // through Int32?, so a null state is written as an empty string and reads back as
                // null.
                return GetValue("MutexState", out result) ? (System.Windows.WindowState)result : new System.Windows.WindowState?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexState", ((Int32?)value).ToString());
            }
        }

        /// <summary>
        /// Mutexの位置(X座標)
        /// </summary>
        public static Double? MutexLeft
        {
            get
            {
                Double result;
                return GetValue("MutexLeft", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexLeft", value.ToString());
            }
        }

        /// <summary>
        /// Mutexの位置(Y座標)
        /// </summary>
        public static Double? MutexTop
        {
            get
            {
                Double result;
                return GetValue("MutexTop", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexTop", value.ToString());
            }
        }

        /// <summary>
        /// Mutexの幅
        /// </summary>
        public static Double? MutexWidth
        {
            get
            {
                Double result;
                return GetValue("MutexWidth", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexWidth", value.ToString());
            }
        }

        /// <summary>
        /// Mutexの高さ
        /// </summary>
        public static Double? MutexHeight
        {
            get
            {
                Double result;
                return GetValue("MutexHeight", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexHeight", value.ToString());
            }
        }

        /// <summary>
        /// 検索画面の位置(X座標)
        /// </summary>
        public static Double? SearchLeft
        {
            get
            {
                Double result;
                // Search geometry keys carry an alignment suffix from GetSizeName, so each layout
                // keeps its own position and size. With VerticalAlign set, this reads
                // SearchLeftVerticalAlign.
                return GetValue(GetSizeName("SearchLeft"), out result) ? result : new Double?();
            }
            set
            {
                // The suffix is worked out again at write time, so toggling an alignment flag
                // between a read and a write stores the value under a different key.
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", GetSizeName("SearchLeft"), value.ToString());
            }
        }

        /// <summary>
        /// 検索画面の位置(Y座標)
        /// </summary>
        public static Double? SearchTop
        {
            get
            {
                Double result;
                return GetValue(GetSizeName("SearchTop"), out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", GetSizeName("SearchTop"), value.ToString());
            }
        }

        /// <summary>
        /// 検索画面の幅
        /// </summary>
        public static Double? SearchWidth
        {
            get
            {
                Double result;
                return GetValue(GetSizeName("SearchWidth"), out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", GetSizeName("SearchWidth"), value.ToString());
            }
        }

        /// <summary>
        /// 検索標準画面の高さ
        /// </summary>
        public static Double? SearchHeight
        {
            get
            {
                Double result;
                return GetValue(GetSizeName("SearchHeight"), out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", GetSizeName("SearchHeight"), value.ToString());
            }
        }
        #endregion Double


        #region bool

        /// <summary>
        /// SolidWorksアドインから検索する時のプロパティ名
        /// </summary>
        public static string SearchPropertyNameForSWAddin
        {
            get
            {
                string result;
                return GetValue("SearchPropertyNameForSWAddin", out result) ? result : "System.Generic.String";
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "SearchPropertyNameForSWAddin", value);
            }
        }
        
        /// <summary>
        /// エクスプローラで検索スタートする時親フォルダを使用するかどうか
        /// </summary>
        public static bool ExplorerSearchDir
        {
            get
            {
                int result = 0;
                // Booleans are stored as "1" or "0". Any parsed nonzero integer reads as true, so
                // "2" gives true, and a missing or non-numeric value gives the default, which is
                // true here.
                return GetValue("ExplorerSearchDir", out result) ? Convert.ToBoolean(result) : true;
            }
            set
            {
                // Written as text rather than as a DWORD, which matches GetValue(string) because
                // it accepts only string values.
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "ExplorerSearchDir", (value ? 1 : 0).ToString());
            }
        }

        /// <summary>
        /// .doc/.xls/.pptファイルでSearchManagerの起動を可能にするかどうか
        /// </summary>
        public static bool ExplorerMSFile
        {
            get
            {
                int result = 0;
                return GetValue("ExplorerMSFile", out result) ? Convert.ToBoolean(result) : true;
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "ExplorerMSFile", (value ? 1 : 0).ToString());
            }
        }

        public static bool VerticalAlign
        {
            get
            {
                int result = 0;
                // Defaults to false when unset. GetSizeName reads this flag before
                // HorizontalAlign.
                return GetValue("VerticalAlign", out result) ? Convert.ToBoolean(result) : false;
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "VerticalAlign", (value ? 1 : 0).ToString());
            }
        }

        public static bool HorizontalAlign
        {
            get
            {
                int result = 0;
                return GetValue("HorizontalAlign", out result) ? Convert.ToBoolean(result) : false;
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "HorizontalAlign", (value ? 1 : 0).ToString());
            }
        }

        /// <summary>
        /// Appends the suffix of the active alignment to a key name. VerticalAlign is checked
        /// first, so with both flags set "SearchTop" becomes "SearchTopVerticalAlign", and with
        /// neither set the base name is used as is. Each call reads one or two registry values.
        /// </summary>
        private static string GetSizeName(string basename)
        {
            if (VerticalAlign)
            {
                return basename + "VerticalAlign";
            }
            else if (HorizontalAlign)
            {
                return basename + "HorizontalAlign";
            }
            else
            {
                return basename;
            }
        }
        #endregion bool

        public static Double? ResultLeft
        {
            get
            {
                Double result;
                // Result window geometry uses fixed key names with no alignment suffix, unlike the
                // search window.
                return GetValue("ResultLeft", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "ResultLeft", value.ToString());
            }
        }

        /// <summary>
        /// 結果画面の位置(Y座標)
        /// </summary>
        public static Double? ResultTop
        {
            get
            {
                Double result;
                return GetValue("ResultTop", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "ResultTop", value.ToString());
            }
        }

        /// <summary>
        /// 結果画面の幅
        /// </summary>
        public static Double? ResultWidth
        {
            get
            {
                Double result;
                return GetValue("ResultWidth", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "ResultWidth", value.ToString());
            }
        }

        /// <summary>
        /// 結果画面の高さ
        /// </summary>
        public static Double? ResultHeight
        {
            get
            {
                Double result;
                return GetValue("ResultHeight", out result) ? result : new Double?();
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "ResultHeight", value.ToString());
            }
        }

        /// <summary>
        /// 一括指定が有効か
        /// </summary>
        public static bool IsApplyToAll
        {
            get
            {
                int result = 0;
                return GetValue("IsApplyToAll", out result) ? Convert.ToBoolean(result) : false;
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "IsApplyToAll", (value ? 1 : 0).ToString());
            }
        }

        /// <summary>
        /// スタンドアロンのResultを使用しているか
        /// </summary>
        public static string StandaloneResult
        {
            get
            {
                string result;
                // An absent or empty value reads as null. The setter writes an empty string for
                // null, which also reads back as null.
                return GetValue("StandaloneResult", out result) ? result : null;
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "StandaloneResult", value ?? string.Empty);
            }
        }

        /// <summary>
        /// レジストリから文字列形式の値を取得
        /// </summary>
        /// <param name="name">取得する値の名前</param>
        /// <param name="value">OUT パラメータ 取得した値</param>
        /// <returns>成功/失敗</returns>
        private static Boolean GetValue(String name, out Double value)
        {
            // The out parameter is zeroed first so that every return path assigns it. On failure,
            // the property getters use their own fallback and ignore the 0.
            value = 0;

            try
            {
                String readText;

                // Delegates to the string overload, which has already rejected null and empty
                // text.
                if (!GetValue(name, out readText))
                    return false;

                // Text that is not a number, such as "abc", fails TryParse and makes the value
                // count as unset.
                if (!Double.TryParse(readText, out value))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Log.WriteLine(ex.ToString());
                // The exception is logged and recorded in Error.Message without a dialog, and the
                // caller falls back to its default.
                ObmeLix.Common.Error.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// レジストリから文字列形式の値を取得
        /// </summary>
        /// <param name="name">取得する値の名前</param>
        /// <param name="value">OUT パラメータ 取得した値</param>
        /// <returns>成功/失敗</returns>
        private static Boolean GetValue(String name, out Int32 value)
        {
            value = 0;

            try
            {
                String readText;

                // Uses the same string overload, so the same missing and empty rules apply before
                // Int32.TryParse.
                if (!GetValue(name, out readText))
                    return false;

                if (!Int32.TryParse(readText, out value))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Log.WriteLine(ex.ToString());
                ObmeLix.Common.Error.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// レジストリから文字列形式の値を取得
        /// </summary>
        /// <param name="name">取得する値の名前</param>
        /// <param name="value">OUT パラメータ 取得した値</param>
        /// <returns>成功/失敗</returns>
        private static Boolean GetValue(String name, out String value)
        {
            value = null;

            try
            {
                // Registry.GetValue returns the supplied empty string when the value name is
                // missing and null when the key itself does not exist. The as cast also turns a
                // non-string value, such as a DWORD, into null.
                value = Microsoft.Win32.Registry.GetValue(
                    "HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2",
                    name, string.Empty) as String;

                // Null and empty both count as unset, so an empty string written by a setter reads
                // as missing.
                if (string.IsNullOrEmpty(value))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                ObmeLix.Common.Log.WriteLine(ex.ToString());
                ObmeLix.Common.Error.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 直前の保存ディレクトリを取得
        /// </summary>
        public static string RevisionSaveAsPath
        {
            get
            {
                string result;
                // Falls back to the user's desktop folder when no path is stored.
                return GetValue("RevisionSaveAsPath", out result) ?
                    result : System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "RevisionSaveAsPath", value);
            }
        }

        /// <summary>
        /// 参照ファイル格納フォルダをExplorerで開くか
        /// </summary>
        public static bool MutexWithRef
        {
            get
            {
                int result = 0;
                // This flag is stored apart from the MutexWithRef field in UserSettingData, and
                // both default to true.
                return GetValue("MutexWithRef", out result) ? Convert.ToBoolean(result) : true;
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexWithRef", (value ? 1 : 0).ToString());
            }
        }

        /// <summary>
        /// チェックアウト時に編集中ファイルの存在を確認する
        /// </summary>
        public static bool MutexCheckUsed
        {
            get
            {
                int result = 0;
                return GetValue("MutexCheckUsed", out result) ? Convert.ToBoolean(result) : true;
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexCheckUsed", (value ? 1 : 0).ToString());
            }
        }

        /// <summary>
        /// リネーム時に参照ファイルを格納するフォルダをExplorerで開くか
        /// </summary>
        public static bool MutexWithRefLinked
        {
            get
            {
                int result = 0;
                return GetValue("MutexWithRefLinked", out result) ? Convert.ToBoolean(result) : true;
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexWithRefLinked", (value ? 1 : 0).ToString());
            }
        }

        /// <summary>
        /// ミューテックスの表示モード
        /// </summary>
        public static DisplayMode MutexDisplayMode
        {
            get
            {
                int result = 0;
                // The stored integer is cast to DisplayMode without checking that it is a defined
                // member. An unset value gives eContent here and eMedium for MutexSWDisplayMode.
                if (GetValue("MutexDisplayMode", out result))
                {
                    return (DisplayMode)result;
                }
                else
                {
                    return DisplayMode.eContent;
                }
            }
            set
            {
                // The enum is written as its integer text, so a member with value 2 is stored as
                // "2".
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexDisplayMode", ((int)value).ToString());
            }
        }

        /// <summary>
        /// SolidWorksのアドイン向けのミューテックスの表示モード
        /// </summary>
        public static DisplayMode MutexSWDisplayMode
        {
            get
            {
                int result = 0;
                if (GetValue("MutexSWDisplayMode", out result))
                {
                    return (DisplayMode)result;
                }
                else
                {
                    return DisplayMode.eMedium;
                }
            }
            set
            {
                Microsoft.Win32.Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Zallevel\\SearchManager2", "MutexSWDisplayMode", ((int)value).ToString());
            }
        }
    }
}
