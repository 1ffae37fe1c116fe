/*
 * Code-behind for a resource dictionary, loading its XAML markup on construction.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObmeLix.UI.Mutex.Panel
{
    public partial class CommonResource : ResourceDictionary
    {
        public CommonResource()
        {
            InitializeComponent();
        }
    }
}
