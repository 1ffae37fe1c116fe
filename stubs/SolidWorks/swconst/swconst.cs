// Stand-in for the SOLIDWORKS API constants (SolidWorks.Interop.swconst) that the project uses;
// SOLIDWORKS is not rebuilt.
namespace SolidWorks.Interop.swconst
{
	public enum swDocumentTypes_e
	{
		swDocNONE = 0,
		swDocPART = 1,
		swDocASSEMBLY = 2,
		swDocDRAWING = 3,
	}

	public enum swActivateDocError_e
	{
		swDocNeedsRebuildWarning = 2,
	}

	public enum swCommandItemType_e
	{
		swToolbarItem = 2,
	}

	public enum swDocTemplateTypes_e
	{
		swDocTemplateTypePART = 1,
		swDocTemplateTypeASSEMBLY = 2,
		swDocTemplateTypeDRAWING = 4,
	}
}
