/*
 * Window whose data context is a model built with a reference to this window. A button click opens
 * that button's predefined context menu just below the button.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObmeLix.UI.FTP
{
    /// <summary>
    /// FTPTestWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FTPTestWindow : Window
    {
        // コンストラクタ
        public FTPTestWindow()
        {
            this.InitializeComponent();

            this.DataContext = new FTPTestWindowModel(this);
        }

        // ボタンクリック時のコンテキストメニュー
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The context menu must already exist on the button. It is enabled and anchored to the
            // button before IsOpen shows it.
            Button button = sender as Button;

            // 作成済みのコンテキストメニュー参照
            button.ContextMenu.IsEnabled = true;
            button.ContextMenu.PlacementTarget = button;
            button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;

            return;
        }

    }
}
