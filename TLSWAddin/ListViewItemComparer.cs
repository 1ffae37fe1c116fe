using System;
using System.Collections;
using System.Windows.Forms;
using ObmeLix.Common;

namespace TLSWAddin
{
    /// <summary>
    /// ファイルリストの並べ替え (列のプロパティの値で比較する)
    /// </summary>
    public class ListViewItemComparer : IComparer
    {
        /// <summary>
        /// null means the file name column, both for sorting and when SetColumn compares columns.
        /// </summary>
        private SystemPropertyItem property;
        private bool ascending = true;
        private StrNatComparer comparer = new StrNatComparer(true);

        /// <summary>コンストラクタ</summary>
        /// <param name="property">並べ替えの基準のプロパティ (null ならファイル名)</param>
        public ListViewItemComparer(SystemPropertyItem property)
        {
            this.property = property;
        }

        public SystemPropertyItem GetProperty()
        {
            return property;
        }

        /// <summary>
        /// 同じ列なら昇順と降順を入れ替え、別の列なら昇順で並べ替える
        /// </summary>
        public void SetColumn(SystemPropertyItem property)
        {
            // Two columns are the same when their CanonicalName values are equal. A null on either
            // side never toggles: it selects that column and resets to ascending.
            if (this.property != null && property != null && this.property.CanonicalName == property.CanonicalName)
            {
                ascending = !ascending;
            }
            else
            {
                this.property = property;
                ascending = true;
            }
        }

        public bool isAscending()
        {
            return ascending;
        }

        public int Compare(object x, object y)
        {
            // Each item's Tag is used as the cache key. An item without a string Tag is looked up
            // under an empty key.
            FileItemData data1 = SwAddin.FidManager.FindCacheFile((x as ListViewItem)?.Tag as string ?? string.Empty);
            FileItemData data2 = SwAddin.FidManager.FindCacheFile((y as ListViewItem)?.Tag as string ?? string.Empty);
            // An item with no cached data compares equal to every other item.
            if (data1 == null || data2 == null) return 0;
            string name = property?.CanonicalName ?? "System.FileName";
            // Dates compare as dates; every other column compares its shown text naturally.
            int result = name.Equals("System.DateModified", StringComparison.OrdinalIgnoreCase)
                ? Nullable.Compare(data1.DateModified, data2.DateModified)
                : comparer.Compare(data1.GetPropValue(name), data2.GetPropValue(name));
            // Descending order negates the result instead of swapping the arguments.
            return ascending ? result : -result;
        }
    }
}
