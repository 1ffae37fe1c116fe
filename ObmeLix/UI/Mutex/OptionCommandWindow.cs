/*
 * Extends the command windows with reference and linked-file items shown next to the selected
 * items. BaseCommandOptionWindow follows the base Loaded steps but uses an OptionCommandViewModel,
 * whose load result is not checked. After the base load, OptionCommandViewModel gathers references
 * and linked files of every origin item, merges them with the origins into one list keyed
 * case-insensitively, and rebuilds it whenever the WithRef or WithLink toggles, stored in
 * RegSettingData, change. Gathered lists are cached, so a toggle mostly filters cached items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Microsoft.VisualBasic.FileIO;

using ObmeLix.Common;
using ObmeLix.Setting;
using ObmeLix.Core.Manager;

namespace ObmeLix.UI.Mutex
{
    public abstract class BaseCommandOptionWindow : BaseCommandWindow
    {
        public BaseCommandOptionWindow() { }
        protected BaseCommandOptionWindow(IntPtr hwnd, string[] paths)
            : base(hwnd, paths)
        { }
        protected BaseCommandOptionWindow(Window parent, MutexItem[] items)
            : base(parent, items)
        { }

        protected override void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                OptionCommandViewModel model = this.DataContext as OptionCommandViewModel;
                if (model == null)
                    return;

                if (!TLSetting.Load())
                {
                    ObmeLix.Common.Error.Show(this);
                }

                // Loads synchronously when the command runs at once, so the full list exists
                // before Execute below; the async path returns at its first await and would leave
                // the list incomplete.
                model.Load(!AutoExec && !AfterOpen);
                if (AfterOpen && !model.ViewCollection.Any(item => item.Item.Exists(true)))
                {
                    Close();
                }
                else
                {
                    this.Topmost = true;
                    this.Activate();
                    Task.Run(async () =>
                    {
                        await Task.Delay(500);
                        this.Dispatcher.Invoke(() =>
                        {
                            this.Topmost = false;
                        });
                    });

                    if (AutoExec || AfterOpen)
                    {
                        Execute();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex.ToString());
            }
        }
    }
    public abstract class OptionCommandViewModel : BaseCommandViewModel
    {
        // 参照リストと関連リスト※参照ファイルのみ用途
        protected List<MutexCommandListItem> refitems = null;
        /// <summary>
        /// Cached results; null means not yet gathered, and once filled they are reused by later
        /// loads.
        /// </summary>
        protected List<MutexCommandListItem> linkeditems = null;

        public OptionCommandViewModel(BaseCommandWindow window, MutexItem[] items)
            :base(window, items)
        {
        }
        public OptionCommandViewModel(BaseCommandWindow window,string[] paths)
            :base(window, paths)
        {
        }
        /// <summary>
        /// Returns false only when the base load fails; a failure while gathering references is
        /// reported by LoadRefLinkItems and still yields true.
        /// </summary>
        public override bool Load(bool async = true)
        {
            if (!base.Load())
            {
                return false;
            }

            if (async)
            {
                AsyncLoad();
            }
            else
            {
                SyncLoad();
            }
            return true;
        }
        /// <summary>
        /// UIコントロールのプロパティを一度に読み込みます。
        /// </summary>
        private void SyncLoad()
        {
            // The same steps as AsyncLoad but blocking; the wait cursor and IsIdle show the busy
            // state until the list is rebuilt.
            Utility.SetCursor(window, Cursors.Wait);
            IsIdle = false;

            LoadRefLinkItems();

            RaisePropertyChanged("ViewCollection");
            RaisePropertyChanged("VisibleRef");
            RaisePropertyChanged("WithRef");

            IsIdle = true;
            Utility.SetCursor(window, null);
        }
        /// <summary>
        /// UIコントロールのプロパティを段階毎に読み込みます。
        /// </summary>
        private async void AsyncLoad()
        {
            // async void, so callers cannot await it; exceptions from the gathering are caught
            // inside LoadRefLinkItems, and the notifications after the await run on the calling
            // context.
            Utility.SetCursor(window, Cursors.Wait);
            IsIdle = false;

            await Task.Run(() =>
            {
                LoadRefLinkItems();
            });

            RaisePropertyChanged("ViewCollection");
            RaisePropertyChanged("VisibleRef");
            RaisePropertyChanged("WithRef");

            IsIdle = true;
            Utility.SetCursor(window, null);
        }
        private bool LoadRefLinkItems()
        {
            try
            {
                // Captured once before the loop: after the first origin creates the list it is no
                // longer null, so checking the field itself would stop gathering after one origin.
                bool isNull_RefItems = refitems == null;
                bool isNull_LinkedItems = linkeditems == null;
                foreach (var origin in origins)
                {
                    if (isNull_RefItems && WithRef)
                    {
                        if (refitems == null)
                        {
                            refitems = new List<MutexCommandListItem>();
                        }
                        // Server-side references are requested for every command type except
                        // eCheckin.
                        refitems.AddRange(GetAllReferenceItems(origin.Item, CommandType != MutexCmdType.eCheckin).Select(i => new MutexCommandListItem(i, CommandType, MutexItemGroupType.eRefItem)));
                    }
                    if (isNull_LinkedItems && WithLink)
                    {
                        if (linkeditems == null)
                        {
                            linkeditems = new List<MutexCommandListItem>();
                        }
                        // Uses the same server flag as references: every command type except
                        // eCheckin.
                        linkeditems.AddRange(origin.Item.GetLinkedFileItems(CommandType != MutexCmdType.eCheckin).Select(i => new MutexCommandListItem(i, CommandType, MutexItemGroupType.eLinkedItem)));
                    }
                }
                // Later writes replace earlier ones with the same key, ignoring case: references,
                // then links, then links of references, then origins. Example: a file that is both
                // a reference and an origin appears once, as the origin.
                Dictionary<string, MutexCommandListItem> data = new Dictionary<string, MutexCommandListItem>(StringComparer.OrdinalIgnoreCase);
                if (WithRef)
                {
                    refitems?.ForEach(item => data[item.Item.Key] = item);
                }
                if (WithLink)
                {
                    linkeditems?.ForEach(item => data[item.Item.Key] = item);
                }
                // The system setting adds linked files of each reference item, but only when both
                // toggles are on; these are not cached and are fetched again on every load.
                if (TLSetting.System.SolidWorksWithRefLinked && WithRef && WithLink)
                {
                    refitems?.ForEach(refitem =>
                    {
                        var linkedfiles = refitem.Item.GetLinkedFileItems(CommandType != MutexCmdType.eCheckin).Select(i => new MutexCommandListItem(i, CommandType, MutexItemGroupType.eLinkedItem));
                        linkedfiles.ToList().ForEach(item => data[item.Item.Key] = item);
                    });
                }
                origins.ForEach(item =>
                {
                    data[item.Item.Key] = item;
                });

                window.ClearSortColumn();
                // Grouped by GroupType; the old column sort is cleared first.
                this.ViewCollection = new ObservableCollection<MutexCommandListItem>(data.Values.OrderBy(item => item.GroupType));

                return true;
            }
            catch (Exception ex)
            {
                Log.WriteLine(ex);
                // On failure the previous ViewCollection is kept and the message is shown.
                Message.ShowError(window, ex.Message);
                return false;
            }
        }

        public bool IsEnableRefType
        {
            get
            {
                return IsIdle && WithRef;
            }
        }
        /// <summary>
        /// True only when both SolidWorks system settings are on and at least one origin's server
        /// path supports references.
        /// </summary>
        public bool IsEnableWithRef
        {
            get
            {
                if (!TLSetting.System.SolidWorksEnable
                    || !TLSetting.System.SolidWorksWithRef)
                        return false;

                return origins.Any(item => PathIO.IsSupportedReference(item.Item.ServerPath));
            }
        }
        public Visibility VisibleRef
        {
            get
            {
                return this.IsEnableWithRef ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The stored preference counts only while references are possible. Setting it saves the
        /// value and reruns the whole Load, including the base load.
        /// </summary>
        public bool WithRef
        {
            get
            {
                if (!IsEnableWithRef)
                    return false;
                return RegSettingData.MutexWithRef;
            }
            set
            {
                RegSettingData.MutexWithRef = value;
                RaisePropertyChanged("WithRef");
                RaisePropertyChanged("IsEnableRefType");

                this.Load();
            }
        }
        /// <summary>
        /// Links need at least one origin that is not a folder.
        /// </summary>
        public bool IsEnableWithLink
        {
            get { return origins.Any(item => !item.IsFolder); }
        }
        /// <summary>
        /// Like WithRef, setting it saves the preference and reloads the list.
        /// </summary>
        public bool WithLink
        {
            get
            {
                if (!IsEnableWithLink)
                    return false;
                return RegSettingData.MutexWithRefLinked;
            }
            set
            {
                RegSettingData.MutexWithRefLinked = value;
                RaisePropertyChanged("WithLink");

                this.Load();
            }
        }
        public Visibility VisibleLink
        {
            get { return this.IsEnableWithLink ? Visibility.Visible : Visibility.Collapsed; }
        }
        /// <summary>
        /// 取得したアイテムに対しての参照関係アイテムの取得方法
        /// </summary>
        protected virtual IEnumerable<MutexItem> GetAllReferenceItems(MutexItem item,bool server)
        {
            // Overridable so derived models can change how references of one item are collected;
            // server is passed through unchanged.
            return item.GetAllReferenceItems(server);
        }
    }
}
