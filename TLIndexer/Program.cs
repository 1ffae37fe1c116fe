using System;
using System.Linq;
using System.Threading;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Remote;
using ObmeLix.Setting;

namespace TLIndexer
{
	/// <summary>
	/// インデクサー: the own search index (build, watch and routine rebuild of SearchDirManager)
	/// and the change history of HistoryDirManager's folders, with the index state published as
	/// TLIndexData over IPC. /StopSearch serves the state without building; /Test opens the
	/// indexer's test window instead.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			try
			{
				Func<IndexerCommand, bool> has = command => args.Any(arg => string.Compare(arg, command.Text(), true) == 0);
				if (has(IndexerCommand.eTest))
				{
					TLSetting.Load();
					return ShowTest();
				}

				var app = new AppCtrl(TLIndexData.Server);
				if (!app.IsServer) return 0;

				TLSetting.Load();

				var history = new HistoryDirManager(true);
				if (history.Load()) history.Watch(TLSetting.System.IndexInternalBufferSize);

				var search = new SearchDirManager(true);
				if (!app.RegisterChannel(search.IndexData)) return 1;
				if (!has(IndexerCommand.eStopSearch) && search.Load())
				{
					search.StartBuild();
					search.Watch(TLSetting.System.IndexInternalBufferSize);
				}

				Thread.Sleep(Timeout.Infinite);
				return 0;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return 1;
			}
		}

		private static int ShowTest()
		{
			return new System.Windows.Application().Run(new ObmeLix.UI.Test.IndexerTestWindow());
		}
	}
}
