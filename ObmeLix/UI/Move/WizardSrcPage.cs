/*
 * Shows the list of source files for a move or rename and controls advancing past it. OnNextButton
 * rejects the step when any listed item is read-only or checked out, and shows an error worded for
 * either a move or a rename. Otherwise it sets a wait cursor, waits for any earlier background run
 * to end, and starts the shared worker. The worker gets the view model and a delegate that
 * performs the base page transition. BackgroundWorker_DoWork passes the items that still exist to
 * mutexmgr.Download, and hands the delegate back as the result only when that call returns true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// WizardSrcPage.xaml の相互作用ロジック
    /// </summary>
    public partial class WizardSrcPage : WizardBasePage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="window">ウィンドウのコントロール</param>
        /// <param name="index">ページ</param>
        public WizardSrcPage(WizardWindow window, int index)
            : base(window, index)
        {
            InitializeComponent();

            // DataContextを設定
            DataContext = new WizardSrcViewModel(this);
        }

        /// <summary>
        /// 一覧
        /// </summary>
        protected override ListView ListView
        {
            get
            {
                return listview;
            }
        }

        /// <summary>
        /// 前へボタンありかどうか
        /// </summary>
        public override bool HasPreviousButton
        {
            get
            {
                // 前へボタンあり
                return true;
            }
        }

        /// <summary>
        /// 次へボタンありかどうか
        /// </summary>
        public override bool HasNextButton
        {
            get
            {
                // 次へボタンあり
                return true;
            }
        }

        /// <summary>
        /// 読み込み時の処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        private void ListView_Loaded(object sender, RoutedEventArgs e)
        {
            WizardSrcViewModel vm = DataContext as WizardSrcViewModel;
            if (vm == null) return;

            // 選択項目1件目を設定
            vm.SelectedItem = vm.Collection.FirstOrDefault();
        }

        /// <summary>
        /// 次へボタンの処理
        /// </summary>
        /// <param name="frame">ウィザードウィンドウフレーム</param>
        /// <param name="nextpage">ページ</param>
        public override void OnNextButton(Frame frame, Page nextpage)
        {
            var vm = DataContext as WizardSrcViewModel;
            if (vm?.Collection == null) return;

            // 編集不可のアイテムが含まれるかチェック
            foreach (var item in vm.Collection)
            {
                if (item.Item.IsReadonly())
                {
                    if (Window.IsMoveFile)
                    {
                        // 読み取りのみに設定されている
                        Message.ShowError(Window, string.Format("{0} は読み取り専用に設定されているため、ファイルを移動できません。", item.ItemName));
                    }
                    else
                    {
                        // 読み取りのみに設定されている
                        Message.ShowError(Window, string.Format("{0} は読み取り専用に設定されているため、ファイル名を変更できません。", item.ItemName));
                    }
                    return;
                }

                if (item.Item.IsCheckout(null))
                {
                    if (Window.IsMoveFile)
                    {
                        // チェックアウトされているため移動できない
                        Message.ShowError(Window, string.Format("{0} は {1} にチェックアウトされているため、ファイルを移動できません。", item.ItemName, item.Item.GetCheckoutUserName()));
                    }
                    else
                    {
                        // チェックアウトされているため名前を変更できない
                        Message.ShowError(Window, string.Format("{0} は {1} にチェックアウトされているため、ファイル名を変更できません。", item.ItemName, item.Item.GetCheckoutUserName()));
                    }
                    return;
                }
            }
            // カーソルをビジー状態にする
            Utility.SetCursor(Window, Cursors.Wait);

            // 前回処理が完了するまで待機
            Utility.WaitEvents(() => bgworker.IsBusy, -1);

            // 非同期処理開始
            bgworker.RunWorkerAsync(new object[] { vm, new Action(() => base.OnNextButton(frame, nextpage)) });
        }

        /// <summary>
        /// バックグラウンド処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        protected override void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                e.Result = null;
                e.Cancel = false;

                object[] args = e.Argument as object[];
                // If the argument array is missing or too short, Result stays null, so no
                // transition delegate is handed back.
                if ((args?.Length ?? 0) < 2) return;

                // 引数1取得
                var vm = args[0] as WizardSrcViewModel;
                if (vm == null) return;

                // 引数2取得
                Action action = args[1] as Action;
                if (action == null) return;

                // Items that no longer exist are left out. The query is evaluated once, by
                // ToArray, in the next step.
                IEnumerable<MutexItem> items = 
                    vm.Collection.Where(item => item.Item.Exists(true)).Select(item => item.Item);

                if (mutexmgr.Download(items.ToArray(), bgworker, 0, 100))
                {
                    // ロック成功時は次ページに行くためデリゲートを返す
                    e.Result = action;
                }

                // Cancellation is checked only after Download. A cancelled run can therefore still
                // carry the delegate in Result if Download succeeded.
                if (bgworker.CancellationPending)
                {
                    // キャンセル
                    e.Cancel = true;
                }
                else
                {
                    // 進捗を完了にする
                    bgworker.ReportProgress(1000, string.Empty);

                    // スリープ
                    Utility.Sleep(250);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown before Download succeeds leaves Result null, so the error
                // is logged and shown without returning the delegate.
                Log.WriteLine(ex);
                Message.ShowError(Window, ex.Message);
            }
        }
    }
}
