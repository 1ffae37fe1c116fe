/*
 * View model for the FTP test window that only keeps a reference to that window.
 */
namespace ObmeLix.UI.FTP
{
    /// <summary>
    /// FTPTestWindow のビューモデル
    /// </summary>
    public class FTPTestWindowModel : ViewModelBase
    {
        private FTPTestWindow window;

        // コンストラクタ
        public FTPTestWindowModel(FTPTestWindow window)
        {
            this.window = window;
        }
    }
}
