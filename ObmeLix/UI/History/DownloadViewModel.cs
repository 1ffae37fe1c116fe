/*
 * View model for downloading one revision, which is held as a single-item Collection. When
 * SolidWorks support is on in the settings, it also lists the revisions that revision refers to as
 * checkable items. SaveFolderPath joins the stored folder with the revision's DateName.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Core.Manager;
using ObmeLix.Setting;

namespace ObmeLix.UI.History
{
    public class DownloadViewModel
        : BaseHistoryViewModel
    {
        public DownloadViewModel(DownloadWindow window, Revision item)
            : base(window)
        {
            this.Collection = new ObservableCollection<Revision>(new Revision[] { item });

            if (TLSetting.System.SolidWorksEnable)
            {
                try
                {
                    // The wait cursor is shown while the referenced revisions are read. The
                    // finally block restores it even if reading them throws.
                    Utility.SetCursor(window, Cursors.Wait);
                    this.RefCollection = new ObservableCollection<RevisionItem>(
                        item.RefRevItems.Select<Revision, RevisionItem>(rev => new RevisionItem(rev)));
                    this.WithRef = true;
                }
                finally
                {
                    Utility.SetCursor(window, null);
                }
            }
            else
            {
                // With the feature off, the list is empty but not null, so bindings and the
                // download filter still work.
                this.RefCollection = new ObservableCollection<RevisionItem>();
            }
        }

        public string SaveFolderPath
        {
            get
            {
                // The path is the stored folder combined with the first revision's DateName. With
                // no revisions, a null first item or a null DateName, an empty string is combined
                // instead.
                return PathIO.CombinePath
                    (RegSettingData.RevisionSaveAsPath, base.Collection.Count <= 0 ? string.Empty : base.Collection[0]?.DateName ?? string.Empty);
            }
            set
            {
                // Only the chosen folder is stored. A later read adds DateName to it again.
                RegSettingData.RevisionSaveAsPath = value;
                RaisePropertyChanged("SaveFolderPath");
            }
        }
    }
}
