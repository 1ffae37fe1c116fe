/*
 * Defines what the folder management screen binds to: the list headers, the root drive nodes, the
 * include and exclude lists, and Save. A subclass supplies each of these for one settings manager.
 */
using System.Collections.Generic;
using ObmeLix.Setting;
using ObmeLix.Common;

namespace ObmeLix.UI.Directory
{
    /// <summary>
    /// フォルダ管理画面のビューモデル
    /// </summary>
    public abstract class ManagementViewModel : ViewModelBase
    {
        /// <summary>含むリストのヘッダテキスト</summary>
        public abstract string IncludeHeader { get; }

        /// <summary>含まないリストのヘッダテキスト</summary>
        public abstract string ExcludeHeader { get; }

        /// <summary>
        /// The owning view, passed on to root TreeNodes so that they record themselves in its
        /// TreeNodes dictionary.
        /// </summary>
        protected ManagementView mgrview = null;

        public ManagementViewModel(ManagementView view)
        {
            this.mgrview = view;
        }
        /// <summary>
        /// 設定を保存する
        /// </summary>
        /// <returns></returns>
        public abstract bool Save();

        /// <summary>
        /// ドライブリスト
        /// </summary>
        public abstract IEnumerable<TreeNode> Drives { get; }

        /// <summary>
        /// 対象とするリスト群
        /// </summary>
        public abstract IEnumerable<ListItem> Includes { get; }

        /// <summary>
        /// 除外するリスト群
        /// </summary>
        public abstract IEnumerable<ListItem> Excludes { get; }
    }
}
