/*
 * Dialog for icon sizes. It registers itself as the view of the given model, so the model's OK and
 * Cancel commands can save user settings and close it through SaveSetting and WindowClose.
 */
using System.Windows;
using System.Windows.Controls;
using System.ServiceProcess;
using ObmeLix.Setting;

namespace ObmeLix.UI.Mutex
{
    /// <summary>
    /// CustomDisplaySetting.xaml の相互作用ロジック
    /// </summary>
    public partial class CustomDisplaySetting : Window, ICustomDisplaySetting
    {
        public CustomDisplaySetting()
        {
            InitializeComponent();
        }

        public CustomDisplaySetting(Window parent, CustomDisplaySettingViewModel model)
            : this()
        {
            this.Owner = parent;
            model._view = this;
            this.DataContext = model;
        }

        #region ICustomDisplaySetting メンバ

        /// <summary>
        /// On failure it shows an error owned by this window and returns false, so the OK command
        /// leaves the dialog open.
        /// </summary>
        public bool SaveSetting()
        {
            if (TLSetting.SaveUserSetting())
            {
                return true;
            }
            else
            {
                ObmeLix.Common.Message.ShowError(this, "設定の保存に失敗しました。");
                return false;
            }
        }
        public void WindowClose(bool dialogResult)
        {
            // DialogResult is set before Close so the caller can tell OK from Cancel.
            DialogResult = dialogResult;
            Close();
        }
        #endregion
    }
}
