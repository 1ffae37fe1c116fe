/*
 * Holds one file pattern from a settings list and gives it a confirm-then-delete command. The
 * command expects the settings view as its parameter. It asks the user to confirm, then calls the
 * subclass's SaveAndRemove and shows an error if that returns false. HideCompareFilePatternItem
 * removes itself from the view model's HideCompareList and saves it. ExcludeFilePatternItem
 * removes itself from the collection bound to the view's ExcludeItems control and saves through
 * the view model with the view passed in.
 */
using System.Windows;
using System.Windows.Controls;

using ObmeLix.Common;

namespace ObmeLix.UI.Main.Setting
{
    /// <summary>
    /// 非表示や除外リストのアイテム用
    /// </summary>
    public abstract class FilePatternListItem : ViewModelBase
    {
        /// <summary>
        /// 削除する処理。
        /// 前準備、コレクションから削除、保存、後続処理。
        /// </summary>
        /// <param name="view">コレクションを保持するView</param>
        /// <returns></returns>
        protected abstract bool SaveAndRemove(UserControl view);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pattern">Filter文字列</param>
        public FilePatternListItem ( string pattern ) {
            // The setter is private, so the pattern is fixed once the item is built.
            FilePattern = pattern;
        }

        /// <summary>
        /// ファイルパターン
        /// </summary>
        public string FilePattern { get; private set; }

        /// <summary>
        /// 削除
        /// </summary>
        public virtual System.Windows.Input.ICommand DeleteCommand {
            get {
                // Each read of the property builds a new command. Its can-execute part always
                // returns true, so the command is never disabled.
                return CreateCommand(o =>
                {
                    // If the parameter is not a MutexAddinView, the command returns silently, with
                    // no dialog and no removal.
                    MutexAddinView view = o as MutexAddinView;
                    if (view == null)
                        return;
                    if (Message.ShowQuestion(view, $"{FilePattern} を削除します。よろしいですか？")) {
                        // SaveAndRemove runs only after the user confirms. A false result from any
                        // cause, including a wrong DataContext, is reported as a save failure.
                        if (!SaveAndRemove(view)) {
                            Message.ShowError(view, "保存に失敗しました。");
                        }
                    }
                },
                o =>
                {
                    return true;
                });
            }
        }
    }

    #region 比較時の除外リスト
    /// <summary>
    /// 比較時の除外リスト
    /// </summary>
    public class HideCompareFilePatternItem : FilePatternListItem
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pattern">Filter文字列</param>
        public HideCompareFilePatternItem ( string pattern ) : base(pattern) { }

        /// <summary>
        /// リストから削除して保存する
        /// </summary>
        /// <param name="view">呼び出し元のView</param>
        /// <returns>成功：true, 失敗：false</returns>
        protected override bool SaveAndRemove ( UserControl view ) {
            // Without a MutexAddinViewModel as DataContext, nothing is removed and false is
            // returned.
            if ( !( view.DataContext is MutexAddinViewModel vm ) )
                return false;
            // The item is removed before saving, so the saved list no longer contains this
            // pattern.
            vm.HideCompareList.Remove(this);
            return vm.SaveHideCompareList();
        }
    }
    #endregion

    #region 排他アドインの除外パターン
    /// <summary>
    /// 排他アドインの除外リスト
    /// </summary>
    public class ExcludeFilePatternItem : FilePatternListItem
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="pattern">Filter文字列</param>
        public ExcludeFilePatternItem ( string pattern ) : base(pattern) { }

        /// <summary>
        /// リストから削除して保存する
        /// </summary>
        /// <param name="view">呼び出し元のView</param>
        /// <returns>成功：true, 失敗：false</returns>
        protected override bool SaveAndRemove ( UserControl view ) {
            // Both casts must succeed: the view model does the saving and the view owns the list
            // control.
            if ( !(view.DataContext is MutexAddinViewModel vm ) )
                return false;
            if ( !(view is MutexAddinView mview ) )
                return false;
            ( mview.ExcludeItems.ItemsSource as System.Collections.ObjectModel.ObservableCollection<FilePatternListItem> )?.Remove(this);
            // If ItemsSource is not an ObservableCollection<FilePatternListItem>, the removal
            // above is skipped but the save still runs.
            return vm.SaveExcludeList(mview);
        }
    }
    #endregion
}
