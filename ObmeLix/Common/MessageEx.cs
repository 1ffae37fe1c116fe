using System.Windows;

namespace ObmeLix.Common
{
    /// <summary>
    /// ObmeLix の画面で使うメッセージ
    /// </summary>
    public static class MessageEx
    {
        /// <summary>
        /// 再起動を促すメッセージを表示します（仮想ドライブの反映には Windows の再起動が必要です）。
        /// </summary>
        public static void ShowRebootMessage(DependencyObject owner)
        {
            Message.ShowInfomation(owner, "仮想ドライブの設定を反映するには、Windows を再起動してください。");
        }
    }
}
