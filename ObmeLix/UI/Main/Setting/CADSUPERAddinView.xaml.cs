/*
 * Code-behind for a user control that only loads its XAML layout and has no logic of its own.
 */
using System.Windows.Controls;

namespace ObmeLix.UI.Main.Setting
{
    /// <summary>
    /// CADSUPERAddinView.xaml の相互作用ロジック
    /// </summary>
    public partial class CADSUPERAddinView : UserControl
    {
        public CADSUPERAddinView()
        {
            InitializeComponent();
        }
    }
}
