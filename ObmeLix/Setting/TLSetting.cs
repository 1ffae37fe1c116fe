/*
 * Holds the application's settings as static state shared by all callers: the system, user and
 * column-header data, the directory managers and a file cache. Load and LoadSearchSetting compare
 * the settings files' last write times with stamps that each keeps separately, and reload in
 * parallel only what changed. After the system settings load, Load also reads from the Mutex
 * database and the search directory manager. Save writes back only the parts that were loaded, and
 * all three entry points store their combined success in IsSaved. The exclusion checks turn user
 * wildcard patterns into case-insensitive regular expressions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Threading.Tasks;
using System.ServiceProcess;
using System.Windows.Forms;

using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using Xceed.Wpf.Toolkit;

using ObmeLix.Common;
using ObmeLix.Core.Database;
using ObmeLix.Core.Manager;
using ObmeLix.Remote;

namespace ObmeLix.Setting
{
	public static class TLSetting
	{
		/// <summary>
		/// Keys are compared ordinally, ignoring case. LoadSearchSetting clears the cache after
		/// every reload attempt of the system settings, Load only after a fully successful one.
		/// </summary>
		public static readonly FileCacheManager CacheData = new FileCacheManager(StringComparer.OrdinalIgnoreCase);

		/// <summary>検索の保存があった場合、True</summary>
		public static bool IsSaved = false;

		#region 各ソース読み込み

		/// <summary>システム設定のロード結果</summary>
		private static bool sysload = false;
		/// <summary>Mutexデータベースのロード結果</summary>
		private static bool mtxdbload = false;
		/// <summary>Indexデータベースのロード結果</summary>
		private static bool idxdbload = false;
		/// <summary>ユーザ設定のロード結果</summary>
		private static bool usrload = false;

		/// <summary>システム設定をロードした日時</summary>
		private static DateTime sysdate = DateTime.MinValue;
		/// <summary>ユーザ設定をロードした日時</summary>
		private static DateTime usrdate = DateTime.MinValue;
		/// <summary>システム設定を検索用でロードした日時</summary>
		private static DateTime syssearch = DateTime.MinValue;
		/// <summary>ユーザ設定を検索用でロードした日時</summary>
		private static DateTime usrsearch = DateTime.MinValue;
		#endregion
		/// <summary>
		/// Filled by the static constructor and replaced on each successful LoadSystemSetting; the
		/// exclusion checks and the save paths read it.
		/// </summary>
		public static SystemSettingData System;
		public static UserSettingData User;
		public static ColomnHeadersSettingData Headers;
		public static HistoryDirManager HistoryDir = new HistoryDirManager();
		public static SearchDirManager SearchDir = new SearchDirManager(false);

		/// <summary>
		/// Runs once before the first use of any member, so System, User and Headers hold
		/// initialized objects before any load. The static field initializers, such as CacheData
		/// and SearchDir, run before this body.
		/// </summary>
		static TLSetting()
		{
			SystemSettingData.Initialize(ref System);
			UserSettingData.Initialize(ref User);
			ColomnHeadersSettingData.Initialize(ref Headers);
		}

		/// <summary>パスの比較文字列パターンを含むファイル名は同一ファイルであると判定しない</summary>
		public static bool IsHideCompareStrFile(string fileName)
		{
			// A null or empty name, or a disabled MutexHideCompareStr option, gives false without
			// looking at the patterns.
			if (string.IsNullOrEmpty(fileName))
				return false;
			if (!System.MutexHideCompareStr)
				return false;
			try
			{
				// Wildcards become regex. Regex.Escape turns '*' into '\*' and '?' into '\?', so
				// after the whole pattern is escaped those tokens are replaced: '*.sld*' becomes
				// '.*\.sld.*'. The match is not anchored, so a pattern can hit anywhere in the
				// name, and '?' matches zero or one character.
				var asterisk = Regex.Escape("*");
				var question = Regex.Escape("?");
				// Empty patterns are skipped, and a single match is enough for true. Exceptions
				// are logged and copied into Error.Message, and the method then returns false.
				return System.MutexHideCompareFilePatterns.Any(pattern => !string.IsNullOrEmpty(pattern) && Regex.IsMatch(fileName, Regex.Escape(pattern).Replace(asterisk, ".*").Replace(question, ".?"), RegexOptions.IgnoreCase));
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
			}
			return false;
		}
		/// <summary>
		/// Creates a new VirtualDriveManager on every read.
		/// </summary>
		public static bool IsNeedReboot { get { return new VirtualDriveManager().IsNeedReboot; } }

		/// <summary>
		/// The checks run in order and the first hit decides: the temp extension on the full path,
		/// then a leading dot on the file name, then the MutexExcludeList patterns matched against
		/// the file name only. A null path throws at EndsWith and ends in false through the catch.
		/// </summary>
		public static bool IsExcludeForMutex(string filepath)
		{
			try
			{
				// 一時ファイルは除外
				if (filepath.EndsWith(Const.TEMP_FILEEXT))
					return true;

				string filename = PathIO.GetFileName(filepath);

				// ファイル名が無ければ除外しない
				if (string.IsNullOrEmpty(filename))
					return false;
				// TL作成用の隠しファイルは除外
				if (filename.StartsWith("."))
					return true;
				// ユーザ指定パターンにて除外
				var asterisk = Regex.Escape("*");
				var question = Regex.Escape("?");
				// LoadSystemSetting empties MutexExcludeList, and it stays empty until
				// LoadMutexSetting reads the excludes from the Mutex database.
				return System.MutexExcludeList.Any(pattern => !string.IsNullOrEmpty(pattern) && Regex.IsMatch(filename, Regex.Escape(pattern).Replace(asterisk, ".*").Replace(question, ".?"), RegexOptions.IgnoreCase));
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
			}
			return false;
		}
		/// <summary>
		/// Same order as IsExcludeForMutex, with one extra step before the patterns:
		/// SearchDir.HasExclude gets the full path, while the IndexExcludeList patterns see only
		/// the file name. With the default list, '~$report.docx' is excluded by '~*' and 'a.zip' by
		/// '*.zip'.
		/// </summary>
		public static bool IsExcludeForIndex(string filepath)
		{
			try
			{
				// 一時ファイルは除外
				if (filepath.EndsWith(Const.TEMP_FILEEXT))
					return true;

				// ファイル名が無ければ除外しない
				var filename = PathIO.GetFileName(filepath); if (string.IsNullOrEmpty(filename)) return false;
				// TL作成用の隠しファイルは除外
				if (filename.StartsWith(".")) return true;
				// リストで指定された文字列を含むフォルダパスは除外
				if (SearchDir.HasExclude(filepath)) return true;
				// ユーザ指定パターンにて除外
				var asterisk = Regex.Escape("*");
				var question = Regex.Escape("?");
				return System.IndexExcludeList.Any(pattern => !string.IsNullOrEmpty(pattern) && Regex.IsMatch(filename, Regex.Escape(pattern).Replace(asterisk, ".*").Replace(question, ".?"), RegexOptions.IgnoreCase));
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
			}
			return false;
		}

		/// <summary>
		/// 検索機能にアクセスする場合に、検索設定をロードするメソッド
		/// </summary>
		public static bool LoadSearchSetting()
		{
			// Search-side loader. It uses its own stamps, syssearch and usrsearch, separate from
			// those of Load, and does not touch the Mutex database.
			bool sysret = false;
			bool usrret = false;
			ObmeLix.Common.Error.Init();
			try
			{
				// 各設定を並行処理にてロードする
				Parallel.Invoke(
					// システム設定
					() =>
					{
						DateTime date;
						PathIO.GetLastWriteTime(Const.SystemSetting, out date);
						// すでにロード済みであれば省く
						if (date == syssearch && syssearch != DateTime.MinValue)
						{
							sysret = true;
							return;
						}

						sysret = LoadSystemSetting();
						if (sysret)
						{
							// ソリッドワークスプロパティの取り込み
							ObmeLix.Wrapper.Utility.LoadSWPropDesc(System.SolidWorksPropDescPath, ref System.UserDefineProperties);
							// The search directory data is loaded only when own search is enabled,
							// and its failure fails the whole system branch.
							if (System.OwnSearchEnable)
							{
								if (!SearchDir.Load())
									sysret = false;
							}
						}

						// The stamp moves only on success, so a failed load is retried on the next
						// call.
						if (sysret)
						{
							// バージョン更新があった場合を除いて更新
							syssearch = date;
						}

						// キャッシュをクリアする
						CacheData.Clear();
					},
					// ユーザ設定
					() =>
					{
						DateTime date;
						PathIO.GetLastWriteTime(Const.UserSetting, out date);
						// すでにロード済みであれば省く
						if (date == usrsearch && usrsearch != DateTime.MinValue)
						{
							usrret = true;
							return;
						}

						usrret = LoadUserSetting();
						if (usrret)
						{
							usrsearch = date;
						}
					});
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex);
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}

			// Both branches must succeed, and the result is also stored in IsSaved. An exception
			// from either lambda reaches the catch wrapped in an AggregateException and gives
			// false.
			return IsSaved = (sysret && usrret);
		}

		/// <summary>
		/// 各ソースをバックグランドスレッド(Task)よりロードメソッドを呼び出す
		/// </summary>
		public static bool Load()
		{
			// Unlike LoadSearchSetting, an unchanged timestamp leaves sysload, mtxdbload,
			// idxdbload and usrload at their values from the previous call. Those flags decide the
			// return value and what Save writes.
			ObmeLix.Common.Error.Init();
			Parallel.Invoke(
				// システム設定
				() =>
				{
					DateTime date;
					PathIO.GetLastWriteTime(Const.SystemSetting, out date);
					// Any difference triggers a reload, not only a newer time.
					if (date != sysdate)
					{
						sysload = LoadSystemSetting();
						if (sysload)
						{
							// ソリッドワークスプロパティの取り込み
							ObmeLix.Wrapper.Utility.LoadSWPropDesc(System.SolidWorksPropDescPath, ref System.UserDefineProperties);

							// The Mutex and index loads start only after the system settings
							// succeed, because they read flags from the newly loaded System. Each
							// flag starts true and becomes false only when an enabled feature
							// fails to load; if the system settings fail, both flags keep their
							// previous values.
							Parallel.Invoke(
								// Mutexデータベースのロード
								() =>
								{
									mtxdbload = true;
									if (System.IsMutexAvailable)
									{
										if (!MutexDirManager.Load() || !LoadMutexSetting())
											mtxdbload = false;
									}
								},
								// Indexデータベースのロード
								() =>
								{
									idxdbload = true;
									if (System.OwnSearchEnable)
									{
										if (!SearchDir.Load())
											idxdbload = false;
									}
								});
						}

						// sysdate advances only when all three loads succeed, so a partial failure
						// forces a full reload on the next call.
						if (sysload && mtxdbload && idxdbload)
						{
							// データベースの変更があった場合を除いて更新
							sysdate = date;

							// キャッシュをクリアする
							CacheData.Clear();
						}
					}
				},
				// ユーザ設定
				() =>
				{
					DateTime date;
					PathIO.GetLastWriteTime(Const.UserSetting, out date);
					if (date != usrdate)
					{
						usrload = LoadUserSetting();
						if (usrload)
						{
							usrdate = date;
						}
					}
				});

			// All four load flags must be true; the result is also stored in IsSaved.
			return IsSaved = (sysload && mtxdbload && idxdbload && usrload);
		}

		/// <summary>
		/// システム設定を保存
		/// </summary>
		public static bool Save(bool indexopt, bool swusrprop)
		{
			// Each half saves only if its last Load succeeded. Otherwise its result stays false,
			// and Save returns false.
			bool sysret = false;
			bool usrret = false;
			ObmeLix.Common.Error.Init();

			Parallel.Invoke(
				() =>
				{
					if (sysload)
					{
						sysret = SaveSystemSetting();

						// ソリッドワークスプロパティの登録
						if (sysret)
						{
							if (swusrprop)
							{
								if (System.SolidWorksEnable)
								{
									if (!ObmeLix.Wrapper.Utility.SaveSWPropDesc(System.SolidWorksPropDescPath, System.UserDefineProperties))
										sysret = false;
								}
							}

							// Mutexデータベースの更新
							if (mtxdbload)
							{
								if (System.IsMutexAvailable)
								{
									if (!SaveMutexSetting())
										sysret = false;
								}
							}

							// Indexデータベースの更新
							if (indexopt)
							{
								if (idxdbload)
								{
									if (System.OwnSearchEnable)
									{
										// The indexer process is stopped before SearchDir is
										// written and started again afterwards, even when the
										// write failed.
										Utility.KillApplication(TLIndexData.FileTitle);
										if (!SearchDir.Save())
											sysret = false;
										Utility.StartIndexer(IndexerCommand.eStartSearch, false);
									}
								}
							}
						}
					}
				},
				() =>
				{
					if (usrload)
					{
						usrret = SaveUserSetting();
					}
				});

			return IsSaved = (sysret && usrret);
		}

		/// <summary>システム設定ファイルのタイムスタンプを更新する</summary>
		public static void UpdateLastWriteTimeSystemSetting()
		{
			// Setting the time to now makes it differ from sysdate and syssearch, so the next Load
			// or LoadSearchSetting reloads the system settings.
			PathIO.SetLastWriteTime(Const.SystemSetting, DateTime.Now);
		}

		private static bool LoadSystemSetting()
		{
			try
			{
				string message = string.Empty;
				// The current object is passed by ref. On failure the method returns before
				// reassigning, so TLSetting.System keeps its old object.
				object cls = TLSetting.System;
				if (!PathIO.LoadXmlFile(Const.SystemSetting, typeof(SystemSettingData), ref cls, out message))
				{
					ObmeLix.Common.Error.Message = message;
					return false;
				}
				TLSetting.System = (SystemSettingData)cls;
				if (Utility.CompareVersion(TLSetting.System.Version, "1.1.0.0") < 0)
				{
					TLSetting.System.MutexExpReadonlyOverlayIcon = true;
					TLSetting.System.MutexHideCompareFilePatterns = new string[] { "*.sld*", "*.png", "*.bmp", "*.jpg" };
					TLSetting.System.MutexHideCompareStr = false;
					TLSetting.System.SolidWorksWithRef = true;
					TLSetting.System.SolidWorksCheckUsed = true;
					TLSetting.System.SolidWorksWithRefLinked = true;
				}
				if (Utility.CompareVersion(TLSetting.System.Version, "1.1.2.0") < 0)
				{
					TLSetting.System.IndexInternalBufferSize = 65536;
					TLSetting.System.IndexOutputLog = false;
					TLSetting.System.IndexExcludeList = new List<string>(new string[] { "~*", "$*", "*.tmp", "*.db", "*.cslock", "*.zip" });
				}
				if (Utility.CompareVersion(TLSetting.System.Version, "1.2.0.0") < 0)
				{
					TLSetting.System.IndexShowExplorer = false;
					TLSetting.System.IndexThumbnailCount = 10000;
					TLSetting.System.IndexSearchCount = 10000;
				}
				if (Utility.CompareVersion(TLSetting.System.Version, "1.3.1.0") < 0)
				{
					TLSetting.System.SearchHistoryCount = 20;
				}

				// These three are reset on every load; LoadSWPropDesc and LoadMutexSetting fill
				// them later from their own sources. Empty paths and a null pattern array get
				// defaults, so later code can use them directly.
				TLSetting.System.UserDefineProperties = new StringPair[0];
				TLSetting.System.MutexExcludeList = new List<string>();
				TLSetting.System.MutexExtensionLinkList = new List<StringPair>();
				if (string.IsNullOrEmpty(TLSetting.System.SolidWorksPropDescPath)) TLSetting.System.SolidWorksPropDescPath = Const.SolidWorksPropDescPath;
				if (string.IsNullOrEmpty(TLSetting.System.IndexDatabasePath)) TLSetting.System.IndexDatabasePath = Const.IndexDatabasePath;
				if (TLSetting.System.MutexHideCompareFilePatterns == null) TLSetting.System.MutexHideCompareFilePatterns = new string[0];

				// バージョン情報は最後に更新
				if (TLSetting.System.Version != Utility.ApplicationVersion)
				{
					// The version is written after all upgrades, so the saved file already holds
					// the upgraded values and the blocks above are skipped next time.
					TLSetting.System.Version = Utility.ApplicationVersion;
					SaveSystemSetting();
				}

				// FTP通信条件の更新
				FTPIO.Initialize(TLSetting.System.MutexFtpKeepAlive, TLSetting.System.MutexFtpUsePassive);

				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}

		private static bool SaveSystemSetting()
		{
			// FTPIO gets the same keep-alive and passive options that are then written to the
			// file.
			try
			{
				// FTP通信条件の更新
				FTPIO.Initialize(System.MutexFtpKeepAlive, System.MutexFtpUsePassive);

				string message;
				if (!PathIO.SaveXmlFile(Const.SystemSetting, typeof(SystemSettingData), TLSetting.System, out message))
				{
					ObmeLix.Common.Error.Message = message;
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}

		private static bool LoadUserSetting()
		{
			try
			{
				string message = string.Empty;
				object cls = TLSetting.User;
				if (!PathIO.LoadXmlFile(Const.UserSetting, typeof(UserSettingData), ref cls, out message))
				{
					ObmeLix.Common.Error.Message = message;
					return false;
				}
				TLSetting.User = (UserSettingData)cls;
				// Same cumulative upgrade pattern as for the system settings. After it, for every
				// version, the icon sizes are raised to at least their Const minimums.
				if (Utility.CompareVersion(TLSetting.User.Version, "1.1.0.0") < 0)
				{
					TLSetting.User.MutexForceCommand = false;
				}
				if (Utility.CompareVersion(TLSetting.User.Version, "1.1.3.0") < 0)
				{
					TLSetting.User.ExtraLargeIconSize = Const.ExtraLargeViewSize;
					TLSetting.User.LargeIconSize = Const.LargeViewSize;
					TLSetting.User.MediumIconSize = Const.MediumViewSize;
				}
				TLSetting.User.ExtraLargeIconSize = Math.Max(TLSetting.User.ExtraLargeIconSize, Const.ExtraLargeViewSize);
				TLSetting.User.LargeIconSize = Math.Max(TLSetting.User.LargeIconSize, Const.LargeViewSize);
				TLSetting.User.MediumIconSize = Math.Max(TLSetting.User.MediumIconSize, Const.MediumViewSize);

				// The version changes only in memory here; it reaches the file on the next
				// SaveUserSetting.
				TLSetting.User.Version = ObmeLix.Common.Utility.ApplicationVersion;
				// Clamps the index to the screens present now: an index of 3 with two monitors
				// becomes 1.
				TLSetting.User.SearchWindowScreenIndex = Math.Min(TLSetting.User.SearchWindowScreenIndex, Screen.AllScreens.Length - 1);
				TLSetting.User.SearchWidth = Math.Max(TLSetting.User.SearchWidth, 600d);
				// Height is clamped to the range 150 to 600, so 100 becomes 150 and 800 becomes
				// 600. Width has only a lower bound of 600.
				TLSetting.User.SearchHeight = Math.Min(Math.Max(TLSetting.User.SearchHeight, 150d), 600d);

				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}

		public static bool SaveUserSetting()
		{
			try
			{
				string message;
				if (!PathIO.SaveXmlFile(Const.UserSetting, typeof(UserSettingData), TLSetting.User, out message))
				{
					ObmeLix.Common.Error.Message = message;
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}

		public static bool LoadMutexSetting()
		{
			try
			{
				// A value overwrites System only when the database returns it and it parses;
				// otherwise the current value stays. The method returns true also when the Mutex
				// feature is off or a read fails, and false only on an exception.
				if (System.IsMutexAvailable)
				{
					// The using block disposes the database object even when a read throws.
					using (ObmeLix.Core.Database.Mutex mutex = new ObmeLix.Core.Database.Mutex())
					{
						string value;

						if (mutex.GetSettingValue(DatabaseSetting.eHistoryMaxCount, out value))
						{
							int historymaxcount;
							if (int.TryParse(value, out historymaxcount))
							{
								System.MutexHistoryMaxCount = historymaxcount;
							}
						}

						if (mutex.GetSettingValue(DatabaseSetting.eCheckinReadonly, out value))
						{
							bool checkinreadonly;
							if (bool.TryParse(value, out checkinreadonly))
							{
								System.MutexCheckinReadonly = checkinreadonly;
							}
						}

						List<string> excludes;
						if (mutex.GetExcludes(out excludes))
							System.MutexExcludeList = excludes;

						List<StringPair> links;
						if (mutex.GetLinkedFiles(out links))
							System.MutexExtensionLinkList = links;
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}

		private static bool SaveMutexSetting()
		{
			try
			{
				// Returns true without writing anything when the Mutex feature is off.
				if (System.IsMutexAvailable)
				{
					using (ObmeLix.Core.Database.Mutex mutex = new ObmeLix.Core.Database.Mutex())
					{
						bool historymaxcount = mutex.SetSettingValue(DatabaseSetting.eHistoryMaxCount, TLSetting.System.MutexHistoryMaxCount.ToString());
						bool checkinreadonly = mutex.SetSettingValue(DatabaseSetting.eCheckinReadonly, TLSetting.System.MutexCheckinReadonly.ToString());
						bool excludes = mutex.SetExcludes(TLSetting.System.MutexExcludeList);
						// All writes always run, even if an earlier one fails.
						return historymaxcount && checkinreadonly && excludes;
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}

		public static bool LoadAvalonDock(ref DockingManager docmanager, ref LayoutDocumentPane docpanel, EventHandler<LayoutSerializationCallbackEventArgs> eventhandler)
		{
			try
			{
				// Without a layout file the method returns true and leaves the current layout
				// unchanged.
				if (!PathIO.ExistsFile(Const.AvalonDock))
					return true;

				XmlLayoutSerializer serializer = new XmlLayoutSerializer(docmanager);
				// The caller's handler is attached before Deserialize, so it is called for each
				// content while the layout is read.
				serializer.LayoutSerializationCallback += eventhandler;
				serializer.Deserialize(Const.AvalonDock);
				// After the restore, every content that is not a LayoutAnchorable is removed from
				// the document panes: from each pane of the parent group when there is one,
				// otherwise from docpanel itself.
				var pane = docpanel.Parent as LayoutDocumentPaneGroup;
				if (pane != null)
				{
					// The loops run backwards, so RemoveAt never shifts an index that has not been
					// visited yet.
					for (int index = pane.Children.Count - 1; index >= 0; index--)
					{
						var child = pane.Children[index] as LayoutDocumentPane;
						for (int contentindex = child.Children.Count - 1; contentindex >= 0; contentindex--)
						{
							if (child.Children[contentindex] is LayoutAnchorable)
								continue;
							child.Children.RemoveAt(contentindex);
						}
					}
				}
				else
				{
					for (int contentindex = docpanel.Children.Count - 1; contentindex >= 0; contentindex--)
					{
						if (docpanel.Children[contentindex] is LayoutAnchorable)
							continue;
						docpanel.Children.RemoveAt(contentindex);
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				return false;
			}
		}

		public static bool SaveAvalonDock(DockingManager docmanager)
		{
			try
			{
				XmlLayoutSerializer serializer = new XmlLayoutSerializer(docmanager);
				serializer.Serialize(Const.AvalonDock);
				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}

		public static bool InitAvalonDock()
		{
			try
			{
				// Deleting the layout file makes the next LoadAvalonDock return early and keep the
				// default layout. A missing file counts as success.
				if (PathIO.ExistsFile(Const.AvalonDock))
				{
					if (!PathIO.DeleteFile(Const.AvalonDock, false))
						return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}

		public static bool SaveColumnHeaders()
		{
			try
			{
				string message;
				if (!PathIO.SaveXmlFile(Const.ColumnHeadersPath, typeof(ColomnHeadersSettingData), TLSetting.Headers, out message))
				{
					ObmeLix.Common.Error.Message = message;
					return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}

		public static bool LoadColumnHeaders()
		{
			try
			{
				string message = string.Empty;
				object cls = default(ColomnHeadersSettingData);
				if (!PathIO.LoadXmlFile(Const.ColumnHeadersPath, typeof(ColomnHeadersSettingData), ref cls, out message))
				{
					ObmeLix.Common.Error.Message = message;
					return false;
				}
				var headers = (ColomnHeadersSettingData)cls;
				// An empty result leaves the current Headers in place while still reporting
				// success.
				if (!headers.IsEmpty)
				{
					TLSetting.Headers = headers;
				}
				return true;
			}
			catch (Exception ex)
			{
				ObmeLix.Common.Log.WriteLine(ex.ToString());
				ObmeLix.Common.Error.Message = ex.Message;
				return false;
			}
		}
	}
}
