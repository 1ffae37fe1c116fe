/*
 * A list entry for one index exclude pattern. Its delete command asks for confirmation, removes
 * the entry from the view's bound exclude collection, and writes the remaining patterns back to
 * the system settings through IndexAddinViewModel.SaveExcludeList.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObmeLix.Common;
using ObmeLix.Setting;

namespace ObmeLix.UI.Main.Setting
{
    public class ExcludeIndexPatternItem : FilePatternListItem
    {
        public ExcludeIndexPatternItem(string pattern) : base(pattern)
        {
        }

        #region Delete

        public override ICommand DeleteCommand
        {
            get
            {
                return CreateCommand(
                    o =>
                    {
                        // The command parameter must be the IndexAddinView itself; any other
                        // parameter makes the command do nothing.
                        var view = o as IndexAddinView;
                        if (view == null)
                            return;

                        if (Message.ShowQuestion(view, string.Format("{0} を削除します。よろしいですか？", this.FilePattern), false))
                        {
                            if (!this.SaveAndRemove(view))
                            {
                                Message.ShowError(view, "保存に失敗しました。");
                            }
                        }
                    },
                    o =>
                    {
                        return true;
                    }
                );
            }
        }

        /// <summary>
        /// Returns false without touching the list when the view is not an IndexAddinView or its
        /// DataContext is not the index view model.
        /// </summary>
        protected override bool SaveAndRemove(UserControl view)
        {
            if (!(view.DataContext is IndexAddinViewModel viewmodel))
                return false;

            if (!(view is IndexAddinView addin))
                return false;

            (addin.ExcludeItems.ItemsSource as ObservableCollection<FilePatternListItem>)?.Remove(this);

            // The entry has already left the bound collection at this point, so it stays gone from
            // the screen even if saving fails.
            return viewmodel.SaveExcludeList(addin);
        }
        #endregion
    }
}
