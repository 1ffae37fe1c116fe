/*
 * Window for a folder's revision history: owned by the given native window, centered on the
 * screen, titled with the folder path and bound to a view model that starts loading at once.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace ObmeLix.UI.Directory
{
    /// <summary>
    /// HistoryDirectoryWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class HistoryDirectoryWindow : Window
    {
        public HistoryDirectoryWindow(IntPtr hwnd, string dirpath)
        {
            InitializeComponent();

            new WindowInteropHelper(this).Owner = hwnd;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Title = string.Format("{0} ({1})", this.Title, dirpath);

            this.DataContext = new HistoryDirectoryViewModel(dirpath);
        }
    }
}
