/*
 * Shows a comparison of two revisions. Load puts the older revision on the left, writes each
 * revision's name and date into the two header buttons, and turns the diff from CompareManager
 * into coloured runs in one TextBlock. UserControl_Loaded must run first: it finds the owning
 * HistoryWindow, which Load needs for its colours, and until then Load returns false. The buttons
 * open one revision's backup file, or the compare view for both. Each button handler shows a wait
 * cursor and resets it in a finally block.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;

using ObmeLix.Common;
using Microsoft.Win32;
using ObmeLix.Setting;
using ObmeLix.Core.Manager;


namespace ObmeLix.UI.History.Panel
{
    /// <summary>
    /// CompareHistoryPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class CompareHistoryPanel : System.Windows.Controls.UserControl
    {
        // ################################################################
        #region フィールド
        private HistoryWindow window = null;

        /// <summary>
        /// After Load, leftRev holds the older revision and rightRev the newer one; both are null
        /// before that, so the button handlers return at once.
        /// </summary>
        private Revision leftRev = null;
        private Revision rightRev = null;
        #endregion

        // ################################################################
        #region オーバーライド
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CompareHistoryPanel()
        {
            InitializeComponent();
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This runs before the window lookup, so the header texts are cleared even when no
            // HistoryWindow is found.
            UpdateNameAndDate();
            this.window = UtilityEx.GetHistoryWindow(this);
            if (this.window == null) return;
            // Only unfrozen brushes can be recoloured; a frozen resource keeps its XAML colour.
            var addBrush = this.Resources["AddBrush"] as SolidColorBrush;
            if (addBrush != null && !addBrush.IsFrozen) {
                addBrush.Color = this.window.HistoryCompareAddColor;
            }
            var deleteBrush = this.Resources["DeleteBrush"] as SolidColorBrush;
            if (deleteBrush != null && !deleteBrush.IsFrozen) {
                deleteBrush.Color = this.window.HistoryCompareDeleteColor;
            }

        }

        #region メソッド
        /// <summary>
        /// ファイルを読み込み
        /// </summary>
        public bool Load(Revision rev1, Revision rev2)
        {
            try {
                // window is set in UserControl_Loaded, so calling Load before the control has
                // loaded returns false.
                if (this.window == null) return false;
                if (rev1 == null || rev2 == null) return false;

                this.leftRev = rev1;
                this.rightRev = rev2;

                // If rev1 is newer, the two are swapped so the left side is always the older one;
                // equal dates keep the given order.
                if (rev1.Date > rev2.Date) {
                    this.leftRev = rev2;
                    this.rightRev = rev1;
                }
                UpdateNameAndDate();

                // Both Text and Inlines are cleared so nothing from the previous comparison
                // remains.
                this.textblock.Text = string.Empty;
                this.textblock.Inlines.Clear();

                CompareManager compMan = new CompareManager(leftRev, rightRev);

                // If Analyze fails, the text stays empty but Load still returns true.
                if (compMan.Analyze()) {
                    Run run = null;
                    foreach (var diffText in compMan.Texts) {
                        // Consecutive pieces with the same status are merged into one Run, and Tag
                        // keeps that status for the check. For example, add, add, delete gives two
                        // runs: one add run and one delete run.
                        if (run == null || diffText.Status != (DiffStatus)run.Tag) {
                            if (run != null) {
                                textblock.Inlines.Add(run);
                            }
                            run = new Run(diffText.Text);
                            run.Tag = diffText.Status;
                            // Any other status, such as unchanged text, gets no background or
                            // decoration.
                            switch (diffText.Status) {
                            case DiffStatus.eAdd:
                                run.Background = new SolidColorBrush(this.window.HistoryCompareAddColor);
                                break;
                            case DiffStatus.eDelete:
                                run.Background = new SolidColorBrush(this.window.HistoryCompareDeleteColor);
                                run.TextDecorations = TextDecorations.Strikethrough;
                                break;
                            }
                        }
                        else {
                            run.Text += diffText.Text;
                        }
                    }
                    // The last run is still pending after the loop, so it is added here.
                    if (run != null) {
                        textblock.Inlines.Add(run);
                    }
                }
                return true;

            }
            catch (Exception ex) {
                // Any exception is logged and reported as false, not rethrown.
                Log.WriteLine(ex.ToString());
                return false;
            }
        }
        #endregion

        #region イベントハンドラ

        /// <summary>
        /// 左側のファイルを開くボタンのイベントハンドラ
        /// </summary>
        private void leftBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.leftRev == null) return;

            try {
                Utility.SetCursor(this, Cursors.Wait);

                if (!Utility.OpenApplication(leftRev.BackupPath)) {
                    Error.Show(null);
                }
            }
            finally {
                Utility.SetCursor(this, null);
            }
        } // leftBtn_Click

        private void image_Click(object sender, RoutedEventArgs e)
        {
            if (this.leftRev == null) return;
            if (this.rightRev == null) return;

            try {
                Utility.SetCursor(this, Cursors.Wait);

                // A new CompareManager is built from the current pair on each click; unlike the
                // side buttons, this needs both revisions.
                CompareManager compMan = new CompareManager(leftRev, rightRev);
                if (!compMan.Open()) {
                    Error.Show(null);
                }
            }
            finally {
                Utility.SetCursor(this, null);
            }
        } // image_Click

        /// <summary>
        /// 右側のファイルを開くボタンのイベントハンドラ
        /// </summary>
        private void rightBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.rightRev == null) return;

            try {
                Utility.SetCursor(this, Cursors.Wait);

                if (!Utility.OpenApplication(rightRev.BackupPath)) {
                    Error.Show(null);
                }
            }
            finally {
                Utility.SetCursor(this, null);
            }
        } // rightBtn_Click

        private void UpdateNameAndDate()
        {
            // The text blocks sit inside each button's template, so they are found by name; if one
            // is not found, that field is skipped.
            var date = this.leftBtn.Template.FindName("filedate", this.leftBtn) as TextBlock;
            if (date != null) {
                date.Text = this.leftRev != null ? this.leftRev.Date.ToString() : string.Empty;
            }
            var name = this.leftBtn.Template.FindName("filename", this.leftBtn) as TextBlock;
            if (name != null) {
                name.Text = this.leftRev != null ? this.leftRev.Name : string.Empty;
            }

            date = this.rightBtn.Template.FindName("filedate", this.rightBtn) as TextBlock;
            if (date != null) {
                date.Text = this.rightRev != null ? this.rightRev.Date.ToString() : string.Empty;
            }
            name = this.rightBtn.Template.FindName("filename", this.rightBtn) as TextBlock;
            if (name != null) {
                name.Text = this.rightRev != null ? this.rightRev.Name : string.Empty;
            }
        }
        #endregion // イベントハンドラ

    }
}
