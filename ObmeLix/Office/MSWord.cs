/*
 * Compares two documents inside Word when the app setting is 0, and otherwise uses the base
 * class's external tool. IsCompare returns false, so there is no text diff. The compare call
 * depends on Word's version string. Any failure inside Word quits the application and returns
 * false.
 */
using System;

namespace ObmeLix.Office
{
	public class MSWord : MSOffice
	{
		public MSWord(Setting.UserSettingData user, Setting.SystemSettingData system) : base(user, system)
		{
			foreach (string ext in this.system.MSOfficeWordExts.Split(','))
			{
				this.exts.Add(ext.Trim('.').ToLower());
			}
		}

		public override bool IsCompare(string ext)
		{
			return false;
		}


		/// <summary>
		/// ファイルを外部比較アプリで開く
		/// </summary>
		/// <param name="filepath1">比較対象ファイルパス1</param>
		/// <param name="filepath2">比較対象ファイルパス2</param>
		/// <returns></returns>
		public override bool Open(string filepath1, string filepath2)
		{
			try
			{
				var isWord = (user.MSOfficeCompareApp == 0);
				if (isWord)
				{
					using (var app = new NetOffice.WordApi.Application())
					{
						try
						{
							double val;
							// A version string such as "16.0" parses to 16, so it uses
							// Application.CompareDocuments with filepath1 as the original. A
							// string that doesn't parse, or a version below 15, takes the
							// Document.Compare branch.
							if (double.TryParse(app.Version, out val) && (int)val >= 15)
							{
								// Both documents open read-only and stay out of the recent-files
								// list.
								using (var doc1 = app.Documents.Open(filepath1, false, true, false))
								{
									using (var doc2 = app.Documents.Open(filepath2, false, true, false))
									{
										app.CompareDocuments(doc1, doc2);
										doc2.Close();
									}
									doc1.Close();
								}
							}
							else
							{
								using (var doc2 = app.Documents.Open(filepath2, false, true, false))
								{
									if (doc2 == null)
										return false;

									// The result goes to a new document, so doc2 can be closed
									// right after.
									doc2.Compare(filepath1, string.Empty, NetOffice.WordApi.Enums.WdCompareDestination.wdCompareDestinationNew, true, false, false, true, true);
									doc2.Close();
								}
							}
							app.Visible = true;
							app.Activate();
							return true;
						}
						catch (Exception exception)
						{
							Common.Log.WriteLine(exception.ToString());
							Common.Error.Message = exception.Message;
							// Quitting here keeps a failed compare from leaving a hidden Word
							// instance running.
							app.Quit();
							return false;
						}
					}
				}
				return base.Open(filepath1, filepath2);
			}
			catch (Exception exception)
			{
				Common.Log.WriteLine(exception.ToString());
				Common.Error.Message = exception.Message;
				return false;
			}
		}
	}
}
