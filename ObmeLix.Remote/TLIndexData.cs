using System;
using ObmeLix.Common;

namespace ObmeLix.Remote
{
    /// <summary>
    /// Shared by .NET Remoting between the indexer, which publishes it, and the settings page,
    /// which polls it.
    /// </summary>
    public class TLIndexData : MarshalByRefObject
    {
        // アプリケーション間でやり取りするときのデータ
        public static readonly string FileTitle = "TLIndexer";
        public static readonly string Server = "Zallevel.ObmeLix.Indexer";

        /// <summary> インデックスの状態 </summary>
        public IndexStatus Status { get; set; }

        /// <summary> 検索フォルダーのファイルリストを取得済みか </summary>
        public bool Crawled { get; set; }

        /// <summary> インデックス済みのファイル数 </summary>
        public int IndexedCount { get; set; }

        /// <summary> インデックス対象のファイル数 </summary>
        public int TotalCount { get; set; }
    }
}
