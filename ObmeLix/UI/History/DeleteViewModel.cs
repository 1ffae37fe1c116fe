/*
 * Holds the revisions chosen for deletion as the Collection of the shared history view model base.
 */
using System.Collections.ObjectModel;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.History
{
    public class DeleteViewModel
        : BaseHistoryViewModel
    {
        public DeleteViewModel(DeleteWindow window, Revision[] items)
            : base(window)
        {
            this.Collection = new ObservableCollection<Revision>(items);
        }
    }
}
