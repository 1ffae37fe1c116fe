/*
 * Code-behind for the file-search settings view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace ObmeLix.UI.Main.Setting
{
    /// <summary>
    /// SearchAddinView.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchAddinView : UserControl
    {
        public SearchAddinView()
        {
            InitializeComponent();
        }
    }
}
