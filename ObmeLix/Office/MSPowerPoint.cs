/*
 * Opens two presentations in PowerPoint when the app setting is 0, and otherwise uses the base
 * class's external tool. IsCompare always returns false, so PowerPoint files are never turned into
 * text.
 */
using System;

namespace ObmeLix.Office
{
	public class MSPowerPoint : MSOffice
	{
		public MSPowerPoint(Setting.UserSettingData user, Setting.SystemSettingData system) : base(user, system)
		{
			foreach (string ext in this.system.MSOfficePowerPointExts.Split(','))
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
				var isPowerPoint = (user.MSOfficeCompareApp == 0);
				if (isPowerPoint)
				{
					using (var app = new NetOffice.PowerPointApi.Application())
					{
						app.Visible = NetOffice.OfficeApi.Enums.MsoTriState.msoTrue;

						using (var pres = app.Presentations.Open(filepath1, NetOffice.OfficeApi.Enums.MsoTriState.msoTrue))
						{
							if (pres == null)
								return false;

							// filepath1 opens read-only, and merging filepath2 into it shows the
							// changes as revisions in that window.
							pres.Merge(filepath2);

							// Marking it saved stops PowerPoint from asking to save the merge
							// result.
							pres.Saved = NetOffice.OfficeApi.Enums.MsoTriState.msoTrue;
						}

						app.Activate();
					}
					return true;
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
