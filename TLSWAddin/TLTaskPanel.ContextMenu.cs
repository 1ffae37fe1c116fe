using System.ComponentModel;
using System.Linq;
using ObmeLix.Common;

namespace TLSWAddin
{
    public partial class TLTaskPanel
    {
        /// <summary>
        /// Entries are enabled from the state of the selected files, by the same rules as the
        /// folder menu. With no file selected the file-only entries are disabled, and the others
        /// act on the selected folder, as their handlers do.
        /// </summary>
        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            if (!(swAddin?.CheckEnableMutex() ?? false))
            {
                e.Cancel = true;
                return;
            }
            FileItemData[] selected = GetSelectedListViewItemData();
            bool folder = selected.Length == 0;
            bool existsServer = selected.Any(data => !string.IsNullOrEmpty(data.ServerPath) && PathIO.ExistsFile(data.ServerPath));
            bool existsLocal = selected.Any(data => !string.IsNullOrEmpty(data.LocalPath) && PathIO.ExistsFile(data.LocalPath));
            bool isReadOnly = !folder && selected.All(data => data.OverlayIconType == OverlayType.eReadonly);
            bool isCheckout = selected.Any(data => data.OverlayIconType == OverlayType.eSelfCheckout || data.OverlayIconType == OverlayType.eOtherCheckout);
            menuItem_View.Enabled = existsServer;
            menuItem_Edit.Enabled = existsServer && !isReadOnly;
            menuItem_History.Enabled = selected.Length == 1 && existsServer;
            menuItem_Delete.Enabled = !folder && !isReadOnly;
            menuItem_Server.Enabled = folder || existsServer;
            menuItem_Download.Enabled = folder || existsServer;
            menuItem_Checkout.Enabled = folder || (existsServer && !isReadOnly && !isCheckout);
            menuItem_Checkin.Enabled = folder || (existsLocal && !isReadOnly);
            menuItem_Cancel.Enabled = folder || selected.Any(data => data.OverlayIconType == OverlayType.eSelfCheckout);
            // Opening the share is offered only where IsUsedFTP is reported, as in the folder menu.
            menuItem_Server.Visible = folder ? GetSelectedTreeNodeData()?.IsUsedFTP ?? false : selected.Any(data => data.IsUsedFTP);
        }
    }
}
