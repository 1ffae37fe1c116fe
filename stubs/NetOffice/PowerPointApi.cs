// Stand-in for NetOffice's PowerPointApi (PowerPointApi.dll), the wrapper of PowerPoint's COM
// objects: only the types and members its callers use. No instance can be had: Application's
// constructor fails as without PowerPoint, so the other members are never reached.
using NetOffice.OfficeApi.Enums;

namespace NetOffice.PowerPointApi
{
	public class Application : COMObject
	{
		public Application()
		{
			throw NotAvailable("PowerPoint.Application");
		}

		public MsoTriState Visible { get; set; }
		public Presentations Presentations { get; }

		public void Activate()
		{
			throw NotAvailable("PowerPoint.Application");
		}
	}

	public class Presentations
	{
		internal Presentations()
		{
		}

		public Presentation Open(string fileName, MsoTriState readOnly)
		{
			throw COMObject.NotAvailable("PowerPoint.Application");
		}
	}

	public class Presentation : COMObject
	{
		internal Presentation()
		{
		}

		public MsoTriState Saved { get; set; }

		public void Merge(string path)
		{
			throw NotAvailable("PowerPoint.Application");
		}
	}
}
