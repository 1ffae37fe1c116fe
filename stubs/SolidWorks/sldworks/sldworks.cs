// Stand-in for the SOLIDWORKS API interop types (SolidWorks.Interop.sldworks) that the project
// calls. SOLIDWORKS is a whole CAD host and is not rebuilt: these are only the COM interfaces, with
// the members the callers use, so that the code that drives a running SOLIDWORKS compiles and can
// be run against a host that implements them. They are COM interfaces (ComImport), as in the real
// interop.
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.sldworks
{
	[ComImport, Guid("4D66A1F2-BA70-46B0-8A83-85B4BF515043")]
	public interface ISldWorks
	{
		EnumDocuments2 EnumDocuments2();
		object ActivateDoc2(string Name, bool Silent, ref int Errors);
		object GetOpenDocSpec(string FileName);
		ModelDoc2 OpenDoc7(object Specification);
		void QuitDoc(string Name);
		void SendMsgToUser(string Message);
	}

	[ComImport, Guid("A5B7B69C-DCE2-47CD-A04B-9A02F2FAE93F")]
	public interface SldWorks : ISldWorks
	{
	}

	[ComImport, Guid("9A5B89E5-7F5E-45F5-9FDD-B6E60AFF94A6")]
	public interface IModelDoc2
	{
		string GetPathName();
		object GetDependencies2(bool Traverseflag, bool Searchflag, bool AddReadOnlyInfo);
		bool Visible { get; set; }
	}

	[ComImport, Guid("3D9154A7-4C75-46FD-8D5D-CFE31E226886")]
	public interface ModelDoc2 : IModelDoc2
	{
	}

	[ComImport, Guid("C916ADC0-AF85-49FD-B3C2-D2407964447A")]
	public interface IEnumDocuments2
	{
		void Next(int celt, out ModelDoc2 rgelt, ref int pceltFetched);
		void Reset();
	}

	[ComImport, Guid("99D77FD6-8BD9-40BB-B3EF-0E2AD87D3FBF")]
	public interface EnumDocuments2 : IEnumDocuments2
	{
	}

	[ComImport, Guid("ADE74C3F-63E3-4193-ADEF-7C72D3E49723")]
	public interface IDocumentSpecification
	{
		int DocumentType { get; set; }
		bool Silent { get; set; }
	}
}
