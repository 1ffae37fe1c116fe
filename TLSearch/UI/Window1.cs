using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

using CodePlex.VirtualizingWrapPanel;

namespace TLSearch.UI
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// The constructor does nothing; this window adds no behavior of its own.
        /// </summary>
        public Window1()
        {
        }
    }
}
