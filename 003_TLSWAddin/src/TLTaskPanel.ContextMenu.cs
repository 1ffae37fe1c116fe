using System.ComponentModel;
using System.Linq;
using ObmeLix.Common;

namespace TLSWAddin
{
    public partial class TLTaskPanel
    {
        /// <summary>
        /// Entries are enabled from the state of the selected files, by the same rules as the
        /// folder menu. With no file selected the file-only entries are disabled, and the
        /// commands act on the selected folder.
        /// </summary>
        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            if (!(swAddin?.CheckEnableMutex() ?? false))
            {
                e.Cancel = true;
                return;
            }
            FileItemData[] selected = GetSelectedListViewItemData();
            bool any = selected.Length > 0;
            bool existsServer = selected.Any(data => !string.IsNullOrEmpty(data.ServerPath) && PathIO.ExistsFile(data.ServerPath));
            bool existsLocal = selected.Any(data => !string.IsNullOrEmpty(data.LocalPath) && PathIO.ExistsFile(data.LocalPath));
            bool isReadOnly = any && selected.All(data => data.OverlayIconType == OverlayType.eReadonly);
            bool isCheckout = selected.Any(data => data.OverlayIconType == OverlayType.eSelfCheckout || data.OverlayIconType == OverlayType.eOtherCheckout);
            menuItem_View.Enabled = existsServer;
            menuItem_Edit.Enabled = existsServer && !isReadOnly;
            menuItem_History.Enabled = selected.Length == 1 && existsServer;
            menuItem_Delete.Enabled = any && !isReadOnly;
            if (!any) return;
            menuItem_Server.Enabled = existsServer;
            menuItem_Download.Enabled = existsServer;
            menuItem_Checkout.Enabled = existsServer && !isReadOnly && !isCheckout;
            menuItem_Checkin.Enabled = existsLocal && !isReadOnly;
            menuItem_Cancel.Enabled = selected.Any(data => data.OverlayIconType == OverlayType.eSelfCheckout);
            // Opening the share is offered only for files that report IsUsedFTP.
            menuItem_Server.Visible = selected.Any(data => data.IsUsedFTP);
        }
    }
}
