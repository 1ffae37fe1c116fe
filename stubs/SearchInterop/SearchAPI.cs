// Stand-in for the Windows Search interop assembly (Microsoft.Search.Interop, SearchAPI): the COM
// interfaces that ObmeLix/Search/Common/WindowsIndexData.cs and QuickCondition.cs call, beside the
// embedded copy of ISearchQueryHelper in ObmeLix/Microsoft/Search/Interop, and compiled into ObmeLix
// with it. Windows Search has no COM server here, so creating CSearchManager fails and the callers
// take their error path.
namespace Microsoft.Search.Interop
{
	public interface ISearchManager
	{
		ISearchCatalogManager GetCatalog(string pszCatalog);
	}

	public interface CSearchManager : ISearchManager
	{
	}

	public interface ISearchCatalogManager
	{
		ISearchQueryHelper GetQueryHelper();
		ISearchCrawlScopeManager GetCrawlScopeManager();
	}

	public interface ISearchCrawlScopeManager
	{
		IEnumSearchScopeRules EnumerateScopeRules();
		void AddHierarchicalScope(string pszURL, int fInclude, int fDefault, int fOverrideChildren);
		void RemoveScopeRule(string pszRule);
		void SaveAll();
	}

	public interface IEnumSearchScopeRules
	{
		void Next(uint celt, out CSearchScopeRule pprgelt, ref uint pceltFetched);
	}

	public interface ISearchScopeRule
	{
		string PatternOrURL { get; }
		int IsIncluded { get; }
		int IsDefault { get; }
	}

	public interface CSearchScopeRule : ISearchScopeRule
	{
	}
}
