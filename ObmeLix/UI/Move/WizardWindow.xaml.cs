/*
 * Window that hosts the move or rename wizard. It collects the source files and the files they
 * use, removing invalid items and duplicates, and leaves MoveItems empty. It then sets up the
 * WizardViewModel and shows the first page once loaded. Button handlers navigate the frame or hand
 * the step to the current page, and each navigation refreshes every computed property on the view
 * model.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.Windows;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// WizardWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class WizardWindow : Window
    {
        #region メンバ変数

        private System.IntPtr parentwnd = System.IntPtr.Zero;

        #endregion

        #region プロパティ

        /// <summary>
        /// Empty arrays by default; the constructors replace them.
        /// </summary>
        public readonly IEnumerable<Core.Manager.MutexItem> SrcItems = new Core.Manager.MutexItem[] { };
        public readonly IEnumerable<Core.Manager.MutexItem> UsedItems = new Core.Manager.MutexItem[] { };
        public Dictionary<Core.Manager.MutexItem, Core.Manager.MutexItem> MoveItems = new Dictionary<Core.Manager.MutexItem, Core.Manager.MutexItem>();

        private bool isMoveFile = true;
        public bool IsMoveFile
        {
            get { return isMoveFile; }
        }

        public WizardDestPage.WizardDestViewModel WizardDestViewModel
        {
            get { return (this.DataContext as WizardViewModel)?.DestDirPage?.DataContext as WizardDestPage.WizardDestViewModel; }
        }

        public System.Windows.Controls.Frame NaviFrame
        {
            get { return frame; }
        }

        #endregion

        #region コンストラクタ

        /// <summary>
        /// Used with a native parent handle; the window is centred on the screen and gets its own
        /// taskbar button, and the move flag also decides whether the checkout page is included.
        /// </summary>
        public WizardWindow(System.IntPtr hwnd, IEnumerable<string> srcpaths, bool move)
        {
            InitializeComponent();

            parentwnd = hwnd;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = true;

            // Invalid paths are dropped and duplicates are merged by lower-cased local path,
            // keeping the first; for example "C:\A.txt" and "c:\a.TXT" give one item.
            SrcItems = srcpaths.Select(path => new Core.Manager.MutexItem(path)).Where(item => item.IsValid).GroupBy(item => item.LocalPath.ToLower()).Select(group => group.First()).ToArray();
            // Used files of all sources are flattened, filtered and merged the same way, then any
            // file that is itself a source is removed, so no file appears in both lists.
            UsedItems = SrcItems.SelectMany(item => item.UsedItems).Where(item => item.IsValid).GroupBy(item => item.LocalPath.ToLower()).Select(group => group.First()).ToArray();
            UsedItems = UsedItems.Where(item => !SrcItems.Any(src => ObmeLix.Common.PathIO.Equal(src.LocalPath, item.LocalPath))).ToArray();
            MoveItems = new Dictionary<Core.Manager.MutexItem, Core.Manager.MutexItem>();

            isMoveFile = move;

            this.DataContext = new WizardViewModel(this, move);
        }

        /// <summary>
        /// Used with a WPF parent; here the checkout page is included only when some source path is
        /// a supported reference type, whatever the move flag.
        /// </summary>
        public WizardWindow(Window parent, IEnumerable<string> srcpaths, bool move)
        {
            InitializeComponent();

            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;

            SrcItems = srcpaths.Select(path => new Core.Manager.MutexItem(path)).Where(item => item.IsValid).GroupBy(item => item.LocalPath.ToLower()).Select(group => group.First()).ToArray();
            UsedItems = SrcItems.SelectMany(item => item.UsedItems).Where(item => item.IsValid).GroupBy(item => item.LocalPath.ToLower()).Select(group => group.First()).ToArray();
            UsedItems = UsedItems.Where(item => !SrcItems.Any(src => ObmeLix.Common.PathIO.Equal(src.LocalPath, item.LocalPath))).ToArray();
            MoveItems = new Dictionary<Core.Manager.MutexItem, Core.Manager.MutexItem>();

            isMoveFile = move;

            this.DataContext = new WizardViewModel(this, SrcItems.Any(item => ObmeLix.Common.PathIO.IsSupportedReference(item.LocalPath)));
        }

        #endregion

        #region イベント

        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as WizardViewModel;
            if (vm == null) return;

            // The first page can only be shown once the frame is loaded; its Navigated event then
            // triggers the first UpdateWindow.
            NaviFrame.NavigationService.Navigate(vm.FirstPage);
        }

        protected void NaviFrame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            UpdateWindow();
        }

        protected void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as WizardViewModel;
            if (vm == null) return;

            NaviFrame.NavigationService.Navigate(vm.PreviousPage);
        }

        protected void NextButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as WizardViewModel;
            if (vm == null) return;

            // Unlike Previous and Skip, Next does not navigate directly; it passes the frame and
            // the clamped next page to the current page's OnNextButton.
            vm.CurrentPage?.OnNextButton(NaviFrame, vm.NextPage);
        }

        protected void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as WizardViewModel;
            if (vm != null)
            {
                NaviFrame.NavigationService.Navigate(vm.NextPage);
            }
        }

        protected void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirming sets DialogResult false; declining sets it to null.
            if (ObmeLix.Common.Message.ShowQuestion("ウィザードを終了します。よろしいですか？", true))
            {
                DialogResult = false;
            }
            else
            {
                DialogResult = null;
            }
        }

        protected void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as WizardViewModel;
            if (vm != null)
            {
                // The current page's finish step runs before DialogResult is set to true.
                vm.CurrentPage?.OnFinishButton();
            }

            DialogResult = true;
        }

        #endregion

        #region メソッド

        /// <summary>
        /// The view model's properties are computed from the current page and announce no changes
        /// themselves, so this raises PropertyChanged for each bound property after every
        /// navigation; a new bound property must be added here to stay current.
        /// </summary>
        public void UpdateWindow()
        {
            var vm = this.DataContext as WizardViewModel;
            if (vm == null) return;

            vm.RaisePropertyChanged("IsEnablePreviousButton");
            vm.RaisePropertyChanged("IsEnableNextButton");
            vm.RaisePropertyChanged("CurrentPage");
            vm.RaisePropertyChanged("IsEnableCancelButton");

            vm.RaisePropertyChanged("PreviousVisibility");
            vm.RaisePropertyChanged("NextVisibility");
            vm.RaisePropertyChanged("SkipVisibility");
            vm.RaisePropertyChanged("FinishVisibility");

            vm.RaisePropertyChanged("WindowTitle");
            vm.RaisePropertyChanged("TitlePage2");
            vm.RaisePropertyChanged("TitlePage3");
            vm.RaisePropertyChanged("TitlePage5");
        }

        #endregion
    }
}
