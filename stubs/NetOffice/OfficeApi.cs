// Stand-in for NetOffice's OfficeApi (OfficeApi.dll): the one shared Office enum its callers use.
namespace NetOffice.OfficeApi.Enums
{
	public enum MsoTriState
	{
		msoTrue = -1
	}
}
