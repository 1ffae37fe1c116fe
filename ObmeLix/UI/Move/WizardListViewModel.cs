/*
 * Page view model with a fixed title and two delegates. On every Loaded event of its page, it runs
 * the source delegate again into a new list and then signals Collection and PageDesc, so the
 * bindings read both again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObmeLix.UI.Move
{
    /// <summary>
    /// 一覧を表示するページのビューモデル。一覧と説明はページを表示するたびに読み直す
    /// </summary>
    public class WizardListViewModel : WizardBaseViewModel
    {
        private readonly string title;
        private readonly Func<string> desc;
        private readonly Func<IEnumerable<MutexDetailListItem>> source;

        public WizardListViewModel(WizardBasePage page, string title, Func<string> desc, Func<IEnumerable<MutexDetailListItem>> source)
            : base(page)
        {
            this.title = title;
            this.desc = desc;
            this.source = source;
            // The handler stays attached for the page's lifetime, so each Loaded event rebuilds
            // the list, not just the first one.
            page.Loaded += (sender, e) => Load();
        }

        /// <summary>
        /// 一覧
        /// </summary>
        public List<MutexDetailListItem> Collection { get; private set; }

        public override string PageTitle
        {
            get { return title; }
        }

        public override string PageDesc
        {
            get { return desc(); }
        }

        private void Load()
        {
            // ToList takes a snapshot; later changes to the source are not seen until the next
            // load, and Collection is null before the first one.
            Collection = source().ToList();
            RaisePropertyChanged("Collection");
            RaisePropertyChanged("PageDesc");
        }
    }
}
