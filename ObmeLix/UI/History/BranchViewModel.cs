/*
 * Holds the one revision to branch as a single-item Collection on the shared history view model
 * base.
 */
using System.Collections.ObjectModel;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.History
{
    public class BranchViewModel
        : BaseHistoryViewModel
    {
        public BranchViewModel(BranchWindow window, Revision item)
            : base(window)
        {
            this.Collection = new ObservableCollection<Revision>(new Revision[] { item });
        }
    }
}
