/*
 * View model for a page-based move or rename wizard. It builds the page list in a fixed order,
 * reads the current page from the window's navigation frame, and turns that page's index, busy
 * state and button flags into enable and visibility values for the wizard buttons. It raises no
 * change notifications of its own, so the window must call its refresh after every navigation. A
 * converter colours the step marks by comparing the shown page's index with each mark's number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ObmeLix.UI.Move
{
    public class WizardViewModel : ViewModelBase
    {
        #region メンバ変数

        protected WizardWindow window = null;
        protected List<WizardBasePage> pages = new List<WizardBasePage>();

        #endregion

        #region コンストラクタ

        public WizardViewModel(WizardWindow window, bool checkout)
        {
            this.window = window;

            // Each page receives pages.Count at the moment it is added, so its Index matches its
            // position: with checkout the indices run Src 0 to Finish 5, without it Src 0 to
            // Finish 4.
            pages.Add(new WizardSrcPage(this.window, pages.Count));
            pages.Add(new WizardDestPage(this.window, pages.Count));
            if (checkout)
            {
                pages.Add(new WizardCheckoutPage(this.window, pages.Count));
            }
            pages.Add(new WizardConfirmPage(this.window, pages.Count));
            pages.Add(new WizardCheckinPage(this.window, pages.Count));
            pages.Add(new WizardFinishPage(this.window, pages.Count));
        }

        #endregion

        #region プロパティ

        public WizardBasePage FirstPage
        {
            get { return GetPage(0); }
        }

        /// <summary>
        /// The destination page is always second, since only the checkout page is optional and it
        /// comes after it.
        /// </summary>
        public WizardDestPage DestDirPage
        {
            get { return GetPage(1) as WizardDestPage; }
        }

        public string WindowTitle
        {
            get { return CurrentPage?.Title; }
        }

        /// <summary>
        /// Step-mark titles use move wording when the window moves files and rename wording
        /// otherwise.
        /// </summary>
        public string TitlePage2
        {
            get { return window.IsMoveFile ? "移動元ファイル" : "変更前の名前"; }
        }

        public string TitlePage3
        {
            get { return window.IsMoveFile ? "移動先フォルダー" : "新しいファイル名"; }
        }

        public string TitlePage5
        {
            get { return window.IsMoveFile ? "移動" : "名前の変更"; }
        }

        public WizardBasePage PreviousPage
        {
            get { return GetPage(PageIndex - 1); }
        }

        public WizardBasePage CurrentPage
        {
            // Null until the frame has navigated to a page; every derived property falls back to a
            // default in that case.
            get { return window.NaviFrame.NavigationService.Content as WizardBasePage; }
        }

        public WizardBasePage NextPage
        {
            get { return GetPage(PageIndex + 1); }
        }

        public string DestDir
        {
            get { return DestDirPage?.SaveFolderPath; }
        }

        private WizardBasePage GetPage(int index)
        {
            // The index is clamped into the list, so Previous on page 0 returns page 0 and Next on
            // the last page returns the last page; for six pages, -1 gives 0 and 7 gives 5.
            return pages[Math.Max(Math.Min(pages.Count - 1, index), 0)];
        }

        private bool IsBusy
        {
            get { return CurrentPage?.IsBusy ?? false; }
        }

        private int PageIndex
        {
            get { return CurrentPage?.Index ?? 0; }
        }

        /// <summary>
        /// スキップボタン有効フラグ
        /// </summary>
        public bool IsEnableSkipButton
        {
            get { return !IsBusy; }
        }

        /// <summary>
        /// 戻るボタン有効フラグ
        /// </summary>
        public bool IsEnablePreviousButton
        {
            get { return !IsBusy && PageIndex > 0; }
        }

        /// <summary>
        /// 次へボタン有効フラグ
        /// </summary>
        public bool IsEnableNextButton
        {
            // Next is disabled on the last page and while the current page is busy; before the
            // first navigation PageIndex is 0, so Next reads as enabled.
            get { return !IsBusy && PageIndex < pages.Count - 1; }
        }

        public bool IsEnableCancelButton
        {
            // Cancel is disabled exactly while the Finish button is visible.
            get { return FinishVisibility != Visibility.Visible; }
        }

        /// <summary>
        /// 戻るボタン表示フラグ
        /// </summary>
        public Visibility PreviousVisibility
        {
            get { return (CurrentPage?.HasPreviousButton ?? false) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// 次へボタン表示フラグ
        /// </summary>
        public Visibility NextVisibility
        {
            get { return (CurrentPage?.HasNextButton ?? false) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// スキップボタン表示フラグ
        /// </summary>
        public Visibility SkipVisibility
        {
            get { return (CurrentPage?.HasSkipButton ?? false) ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// 完了ボタンの表示フラグ
        /// </summary>
        public Visibility FinishVisibility
        {
            get { return (CurrentPage?.HasFinishButton ?? false) ? Visibility.Visible : Visibility.Collapsed; }
        }

        #endregion
    }


    /// <summary>
    /// 表示中ページのインデックスからインデックスマークを青で描画するコンバータ
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(WizardBasePage), typeof(System.Windows.Media.SolidColorBrush))]
    public sealed class PageToSolidBrushConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The converter parameter is each mark's page number; ConvertToInt32 turns a parameter of
        /// "2" into 2, and the mark turns blue when the shown page's Index is 2. A null or non-page
        /// value gives light grey.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //表示中ページのインデックスとインデックスが等しい場合、青色
            var page = value as WizardBasePage;
            if (page != null)
            {
                var pageIndex = page?.Index;
                var markIndex = System.Convert.ToInt32(parameter);
                if (pageIndex == markIndex)
                {
                    return new System.Windows.Media.SolidColorBrush(Colors.Blue);
                }
            }

            //上記以外
            return new System.Windows.Media.SolidColorBrush(Colors.LightGray);
        }

        /// <summary>
        /// One-way only; converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
