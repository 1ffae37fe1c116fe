/*
 * Loads the latest revisions from a history database whose type is chosen at runtime, and shows
 * them as list items in a history window. The constructor starts the load on a worker thread. The
 * view binds to Collection and reads it again when the load raises a change notice. Each
 * HistoryListItem wraps one Revision, formats its fields for display and fetches its file icon in
 * the background on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Core.Database;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.History
{
    public class AllHistoryViewModel : ViewModelBase
    {
        private AllHistoryWindow window = null;
        private List<HistoryListItem> items = new List<HistoryListItem>();

        /// <summary>
        /// dbclass needs a public parameterless constructor and must derive from History, or the
        /// load fails and is logged. The constructor returns before the load ends.
        /// </summary>
        public AllHistoryViewModel(AllHistoryWindow window, Type dbclass)
        {
            this.window = window;
            LoadHistory(dbclass);
        }

        /// <summary>
        /// Each read copies items into a new collection. Edits to a returned collection never reach
        /// items, and the binding needs the change notice to see loaded data.
        /// </summary>
        public ObservableCollection<HistoryListItem> Collection
        {
            get { return new ObservableCollection<HistoryListItem>(items); }
        }

        private async void LoadHistory(Type dbclass)
        {
            // The list is built on a worker thread and replaces items whole, so the view reads
            // either the empty list or the full one.
            await System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // If the created object is not a History, the as cast yields null and the call
                    // below throws, which the catch handles.
                    using (ObmeLix.Core.Database.History history = Activator.CreateInstance(dbclass) as ObmeLix.Core.Database.History)
                    {
                        List<Revision> _list = new List<Revision>();

                        history.GetLastRevisions(ref _list);
                        items = _list.ConvertAll(rev => new HistoryListItem(rev));
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString());
                    // A failed load is logged and leaves the list empty; no exception reaches the
                    // caller.
                    Error.Message = e.Message;
                }
            });
            // This runs after the await, back on the caller's context. The binding reads
            // Collection again once, whether the load worked or not.
            RaisePropertyChanged("Collection");
        }

        /// <summary>
        /// Each read makes a new command whose can-execute check always returns true. The three
        /// commands below work the same way.
        /// </summary>
        public ICommand ViewCommand
        {
            get
            {
                return this.CreateCommand(ShowView, o => true);
            }
        }

        public ICommand OpenDirCommand
        {
            get
            {
                return this.CreateCommand(OpenDir, o => true);
            }
        }

        public ICommand RestoreCommand
        {
            get
            {
                return this.CreateCommand(Restore, o => true);
            }
        }

        public ICommand ErasureCommand
        {
            get
            {
                return this.CreateCommand(Erasure, o => true);
            }
        }

        private void ShowView(object o)
        {
            Message.ShowInfomation(window, "未実装");
        }

        private void OpenDir(object o)
        {
            Message.ShowInfomation(window, "未実装");
        }

        private void Restore(object o)
        {
            Message.ShowInfomation(window, "未実装");
        }

        private void Erasure(object o)
        {
            Message.ShowInfomation(window, "未実装");
        }
    }

    public class HistoryListItem : ViewModelBase
    {
        private Revision revision = null;
        private System.Windows.Media.Imaging.BitmapSource icon = null;
        /// <summary>
        /// Items start out selected.
        /// </summary>
        private bool selected = true;

        public HistoryListItem(Revision revision)
        {
            this.revision = revision;
        }

        public bool IsSelected
        {
            get { return this.selected; }
            set
            {
                this.selected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public string ItemName
        {
            get { return revision.Name; }
        }

        public string FolderPath
        {
            // Shows the folder that holds the revision's Path, not the file itself.
            get { return PathIO.GetParentPath(revision.Path); }
        }

        public string Modified
        {
            get { return revision.Date.ToString(); }
        }

        public string Status
        {
            // The name of the WatcherChangeTypes value, for example Changed or Deleted.
            get { return revision.Type.ToString(); }
        }

        public bool IsDeleted
        {
            get { return revision.Type == System.IO.WatcherChangeTypes.Deleted; }
        }

        public int IconSize
        {
            get { return 16; }
        }

        /// <summary>
        /// The first read returns null and starts a background load. Bindings get the icon when the
        /// Icon change notice fires. While icon is still null, each read starts another load. Any
        /// error here yields null.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource Icon
        {
            get
            {
                try
                {
                    if (this.icon == null)
                        LoadIcon();
                    return this.icon;
                }
                catch
                {
                    return null;
                }
            }
        }

        protected async void LoadIcon()
        {
            if (this.icon == null)
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        // Fetches the icon of the backup copy at IconSize, 16 pixels. A failure is
                        // logged and leaves icon null, so no notice is raised.
                        this.icon = Utility.GetFileIcon(revision.BackupPath, DisplayMode.eSmall, IconSize, false);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(e.ToString());
                        Error.Message = e.Message;
                    }
                });
                if (this.icon != null)
                    RaisePropertyChanged("Icon");
            }
        }
    }
}
