/*
 * User control code-behind that only loads its XAML content.
 */
using System.Windows.Controls;

namespace ObmeLix.UI.Common
{
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            InitializeComponent();
        }

    }
}
