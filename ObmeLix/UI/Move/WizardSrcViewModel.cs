/*
 * Builds the source page's list and heading texts. The window's source items are sorted by name
 * with StrNatComparer and wrapped as MutexDetailListItem rows. The title and description switch
 * between move and rename wording based on IsMoveFile.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ObmeLix.Common;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// 移動元ページのビューモデル
    /// </summary>
    public class WizardSrcViewModel : WizardBaseViewModel
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="page">移動元ページ</param>
        public WizardSrcViewModel(WizardSrcPage page)
            : base(page)
        {
            // 必要な項目の情報だけ返す
            StrNatComparer comparer = new StrNatComparer(true);
            // The list is built once here, so later changes to SrcItems do not appear in
            // Collection.
            var items = Page.Window.SrcItems;
            Collection = new ObservableCollection<MutexDetailListItem>(
                items.OrderBy(item => item.Name, comparer).Select(item => new MutexDetailListItem(item)));
            // Collection is an auto-property with no notification of its own, so the change is
            // raised here explicitly.
            RaisePropertyChanged(nameof(Collection));
        }

        /// <summary>
        /// 一覧
        /// </summary>
        public ObservableCollection<MutexDetailListItem> Collection { get; private set; }

        /// <summary>
        /// 見出し
        /// </summary>
        public override string PageTitle
        {
            get
            {
                // For example, with IsMoveFile true the title becomes "移動するファイルの一覧の確認".
                return string.Format("{0}するファイルの一覧の確認", Page.Window.IsMoveFile ? "移動" : "名前を変更");
            }
        }

        /// <summary>
        /// 説明
        /// </summary>
        public override string PageDesc
        {
            get
            {
                return string.Format("下記のファイルの{0}が実行されます。", Page.Window.IsMoveFile ? "移動" : "名前の変更");
            }
        }
    }
}
