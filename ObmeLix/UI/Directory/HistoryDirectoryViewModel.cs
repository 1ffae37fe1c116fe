/*
 * Loads every revision of the files under a folder on a background task started by the
 * constructor, orders them newest first and then notifies Collection. Errors are logged and placed
 * in Error.Message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.UI.History;

namespace ObmeLix.UI.Directory
{
    /// <summary>
    /// フォルダー配下のファイルの全リビジョンを、履歴データベースから新しい順に読み込む
    /// </summary>
    public class HistoryDirectoryViewModel : ViewModelBase
    {
        private List<HistoryListItem> items = new List<HistoryListItem>();

        public HistoryDirectoryViewModel(string dirpath)
        {
            LoadHistory(dirpath);
        }

        public ObservableCollection<HistoryListItem> Collection
        {
            // Each read returns a new copy of the loaded list.
            get { return new ObservableCollection<HistoryListItem>(items); }
        }

        private async void LoadHistory(string dirpath)
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var revs = new List<Revision>();
                    using (var history = new Core.Database.History())
                    {
                        foreach (var row in history.GetMasters(dirpath))
                        {
                            // A new manager for each master row keeps each file's revisions
                            // separate while loading.
                            var manager = new HistoryManager(typeof(Core.Database.History));
                            if (manager.Load((string)row[1]))
                                revs.AddRange(manager.Items);
                        }
                    }
                    // The sort runs over the revisions of all files together, not file by file.
                    items.AddRange(revs.OrderByDescending(rev => rev.Date).Select(rev => new HistoryListItem(rev)));
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString());
                    Error.Message = e.Message;
                }
            });
            // This runs after the task, even after a caught failure, so the view shows whatever
            // was loaded.
            RaisePropertyChanged("Collection");
        }
    }
}
