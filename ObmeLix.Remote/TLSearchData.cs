using System;

namespace ObmeLix.Remote
{
    /// <summary>
    /// Remoting data of the search bar program.
    /// </summary>
    public class TLSearchData : MarshalByRefObject
    {
        // アプリケーション間でやり取りするときのデータ
        public static readonly string FileTitle = "TLSearch";
    }
}
