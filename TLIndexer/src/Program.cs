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
	/// TLIndexData over IPC. /StopSearch serves the state without building.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			try
			{
				var app = new AppCtrl(TLIndexData.Server);
				if (!app.IsServer) return 0;

				TLSetting.Load();

				var history = new HistoryDirManager(true);
				if (history.Load()) history.Watch(TLSetting.System.IndexInternalBufferSize);

				var search = new SearchDirManager(true);
				if (!app.RegisterChannel(search.IndexData)) return 1;
				if (!args.Any(arg => string.Compare(arg, IndexerCommand.eStopSearch.Text(), true) == 0) && search.Load())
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
	}
}
