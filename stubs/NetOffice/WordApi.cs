// Stand-in for NetOffice's WordApi (WordApi.dll), the wrapper of Word's COM objects: only the types
// and members its callers use. No instance can be had: Application's constructor fails as without
// Word, so the other members are never reached.
namespace NetOffice.WordApi
{
	public class Application : COMObject
	{
		public Application()
		{
			throw NotAvailable("Word.Application");
		}

		public string Version { get; }
		public Documents Documents { get; }
		public bool Visible { get; set; }

		public Document CompareDocuments(Document originalDocument, Document revisedDocument)
		{
			throw NotAvailable("Word.Application");
		}

		public void Activate()
		{
			throw NotAvailable("Word.Application");
		}

		public void Quit()
		{
			throw NotAvailable("Word.Application");
		}
	}

	public class Documents
	{
		internal Documents()
		{
		}

		public Document Open(string fileName, object confirmConversions, object readOnly, object addToRecentFiles)
		{
			throw COMObject.NotAvailable("Word.Application");
		}
	}

	public class Document : COMObject
	{
		internal Document()
		{
		}

		public void Close()
		{
			throw NotAvailable("Word.Application");
		}

		public void Compare(string name, object authorName, object compareTarget, object detectFormatChanges, object ignoreAllComparisonWarnings, object addToRecentFiles, object removePersonalInformation, object removeDateAndTime)
		{
			throw NotAvailable("Word.Application");
		}
	}
}

namespace NetOffice.WordApi.Enums
{
	public enum WdCompareDestination
	{
		wdCompareDestinationNew = 2
	}
}
