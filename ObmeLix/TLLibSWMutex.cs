/*
 * Supplies the file-transfer hooks for these documents, and all six handlers (download, upload,
 * checkout, checkin, cancel-checkout and delete) do nothing, so none of these events affects the
 * files.
 */
namespace ObmeLix
{
    public class TLLibSWMutex : Addin.TLLibMutex
    {
        public override void OnDownload(string serverpath, string localpath)
        {
        }
        public override void OnUpload(string serverpath, string localpath)
        {
        }
        public override void OnCheckout(string serverpath, string localpath)
        {
        }
        public override void OnCheckin(string serverpath, string localpath)
        {
        }
        public override void OnCancelCheckout(string serverpath, string localpath)
        {
        }
        public override void OnDelete(string serverpath, string localpath)
        {
        }
    }
}
