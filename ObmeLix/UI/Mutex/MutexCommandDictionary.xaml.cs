/*
 * Code-behind that only loads this resource dictionary's markup.
 */
using System.Windows;

namespace ObmeLix.UI.Mutex
{
    public partial class MutexCommandDictionary : ResourceDictionary
    {
        public MutexCommandDictionary()
        {
            InitializeComponent();
        }
    }
}
