/*
 * Exposes TLLibSearch to COM callers by forwarding each call to one TLLibSearch instance kept for
 * the object's life, boxing the string array result as a plain object out-parameter.
 */
using System.Runtime.InteropServices;
using TLSWSearchLib;

namespace ObmeLix.Interface
{
	/// <summary>
	/// SOLIDWORKSアドインのキーワード検索サーバー (TLLibSearch)
	/// </summary>
	[Guid("AB8D20BF-CC68-4B5C-969B-EDC61BEFA32E")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ZallevelObmeLix.TLSWSearch")]
	public class TLSWSearch : ITLSWSearch
	{
		private TLLibSearch search = new TLLibSearch();

		public void Search(string[] FolderPath, string KeyWord, string canonicalname, string columProperyname, bool isAcending, out object filedirs, out bool pRetVal)
		{
			string[] files;
			pRetVal = this.search.Search(FolderPath, KeyWord, canonicalname, columProperyname, isAcending, out files);
			// The string array is handed back boxed in an object, and pRetVal carries
			// TLLibSearch's result flag.
			filedirs = files;
		}

		public void Connected(out bool rRetVal)
		{
			rRetVal = this.search.Connected();
		}
	}
}
