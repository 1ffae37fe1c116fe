/*
 * Base for the Word, Excel and PowerPoint handlers. It holds the extension set that each subclass
 * fills and gates IsCompare and IsOpen on system.MSOfficeEnable. Open starts an external compare
 * program with the two paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObmeLix.Office
{
	public abstract class MSOffice : Common.TLLibCompare
	{
		protected HashSet<string> exts = new HashSet<string>();

		public MSOffice(Setting.UserSettingData user, Setting.SystemSettingData system) : base(user, system)
		{
		}

		public override bool IsCompare(string ext)
		{
			// By default a type can be text-compared exactly when it can be opened. Word and
			// PowerPoint override this to return false.
			if(system.MSOfficeEnable)
				return IsOpen(ext);
			return false;
		}

		public override bool IsOpen(string ext)
		{
			if (system.MSOfficeEnable)
				return this.exts.Contains(ext.Trim('.').ToLower());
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
				string path = string.Empty;
				// Setting 1 looks up WinMerge. Any other value uses the configured path.
				if(user.MSOfficeCompareApp != 1)
				{
					path = user.MSOfficeCompareAppPath;
					if (string.IsNullOrEmpty(path))
					{
						Common.Message.ShowError("外部比較ツールのファイルパスが設定されていません。");
						return false;
					}
				}
				else
				{
					path = Common.PathIO.GetWinMergePath();
					if (string.IsNullOrEmpty(path))
					{
						Common.Message.ShowError("WinMergeがインストールされていません。");
						return false;
					}
				}
				if (!Common.PathIO.ExistsFile(path))
				{
					Common.Message.ShowError(string.Format("{0} が存在しません。", path));
					return false;
				}
				// Both paths are quoted so spaces survive. The method returns once the process has
				// started and doesn't wait for it to finish.
				using (var process = Process.Start(path, string.Format("\"{0}\" \"{1}\"", filepath1, filepath2)))
				{
					return process != null;
				}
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
