/*
 * Modal password prompt owned by the given window; OK copies the PasswordBox contents into
 * Password and closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObmeLix.UI.Common
{
    public partial class InputPasswordWindow : Window
    {
        public InputPasswordWindow(Window parent)
        {
            InitializeComponent();
            this.Owner = parent;
        }
        /// <summary>
        /// パスワード
        /// </summary>
        public string Password = string.Empty;

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            this.Password = this.password.Password;
            this.DialogResult = true;
        }
    }
}
