// Stand-in for the SOLIDWORKS API interop types (SolidWorks.Interop.sldworks) that the project
// calls. SOLIDWORKS is a whole CAD host and is not rebuilt: these are only the COM interfaces and
// event delegates, with the members the callers use, so that the code that drives a running
// SOLIDWORKS compiles and can be run against a host that implements them (stubs/SolidWorks/host).
// They are COM interfaces (ComImport), as in the real interop.
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.sldworks
{
	[ComImport, Guid("4D66A1F2-BA70-46B0-8A83-85B4BF515043")]
	public interface ISldWorks
	{
		ModelDoc2 IActiveDoc2 { get; }
		TaskpaneView CreateTaskpaneView2(string Bitmap, string ToolTip);
		object Frame();
		Frame IFrameObject();
		CommandManager GetCommandManager(int Cookie);
		object GetFirstDocument();
		object OpenDoc(string FileName, int Type);
		bool SetAddinCallbackInfo(int ModuleHandle, object AddinCallbacks, int AddinID);
		EnumDocuments2 EnumDocuments2();
		object ActivateDoc2(string Name, bool Silent, ref int Errors);
		object GetOpenDocSpec(string FileName);
		ModelDoc2 OpenDoc7(object Specification);
		void QuitDoc(string Name);
		void SendMsgToUser(string Message);
	}

	/// <summary>
	/// The SOLIDWORKS interop gives SldWorks a CoClass, so that new SldWorks() starts SOLIDWORKS;
	/// none is declared here, so an instance comes only from a class that implements it, such as
	/// the host's HostApp.
	/// </summary>
	[ComImport, Guid("A5B7B69C-DCE2-47CD-A04B-9A02F2FAE93F")]
	public interface SldWorks : ISldWorks, DSldWorksEvents_Event
	{
	}

	public delegate int DSldWorksEvents_ActiveDocChangeNotifyEventHandler();
	public delegate int DSldWorksEvents_DocumentLoadNotify2EventHandler(string docTitle, string docPath);
	public delegate int DSldWorksEvents_FileNewNotify2EventHandler(object NewDoc, int DocType, string TemplateName);
	public delegate int DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler();
	public delegate int DSldWorksEvents_FileOpenPreNotifyEventHandler(string FileName);
	public delegate int DSldWorksEvents_FileOpenPostNotifyEventHandler(string FileName);

	/// <summary>
	/// In the SOLIDWORKS interop this event interface carries ComEventInterface, and its handlers
	/// are wired to the application's connection points; here it is a plain interface, so events
	/// fire only when the implementing class raises them itself.
	/// </summary>
	[ComImport, Guid("D4A0AB48-E7A0-4A43-B04D-1D5B8A7F5C31")]
	public interface DSldWorksEvents_Event
	{
		event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
		event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;
		event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
		event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;
		event DSldWorksEvents_FileOpenPreNotifyEventHandler FileOpenPreNotify;
		event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;
	}

	[ComImport, Guid("9A5B89E5-7F5E-45F5-9FDD-B6E60AFF94A6")]
	public interface IModelDoc2
	{
		string GetPathName();
		object GetNext();
		object GetFirstModelView();
		bool GetSaveFlag();
		int GetType();
		ModelDocExtension Extension { get; }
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

	[ComImport, Guid("2D7A0E3B-5E4F-4C55-9A0C-7E1F6C1B8D02")]
	public interface IModelDocExtension
	{
		bool RunCommand(int CommandID, string NewTitle);
	}

	[ComImport, Guid("B6C1E6F0-3B9E-4E8A-8F0D-4C2B7A9D1E13")]
	public interface ModelDocExtension : IModelDocExtension
	{
	}

	public delegate int DPartDocEvents_FileSavePostNotifyEventHandler(int saveType, string FileName);
	public delegate int DPartDocEvents_DestroyNotifyEventHandler();

	[ComImport, Guid("8F2D3C4A-1B5E-4D6F-9A7B-0C1D2E3F4A24")]
	public interface PartDoc
	{
		event DPartDocEvents_FileSavePostNotifyEventHandler FileSavePostNotify;
		event DPartDocEvents_DestroyNotifyEventHandler DestroyNotify;
	}

	public delegate int DAssemblyDocEvents_FileSavePostNotifyEventHandler(int saveType, string FileName);
	public delegate int DAssemblyDocEvents_DestroyNotifyEventHandler();

	[ComImport, Guid("9A3E4D5B-2C6F-4E70-8B8C-1D2E3F4A5B35")]
	public interface AssemblyDoc
	{
		event DAssemblyDocEvents_FileSavePostNotifyEventHandler FileSavePostNotify;
		event DAssemblyDocEvents_DestroyNotifyEventHandler DestroyNotify;
	}

	public delegate int DDrawingDocEvents_FileSavePostNotifyEventHandler(int saveType, string FileName);
	public delegate int DDrawingDocEvents_DestroyNotifyEventHandler();

	[ComImport, Guid("AB4F5E6C-3D70-4F81-9C9D-2E3F4A5B6C46")]
	public interface DrawingDoc
	{
		event DDrawingDocEvents_FileSavePostNotifyEventHandler FileSavePostNotify;
		event DDrawingDocEvents_DestroyNotifyEventHandler DestroyNotify;
	}

	[ComImport, Guid("BC5A6F7D-4E81-4A92-8DAE-3F4A5B6C7D57")]
	public interface IModelView
	{
		object GetNext();
	}

	public delegate int DModelViewEvents_DestroyNotify2EventHandler(int destroyType);
	public delegate int DModelViewEvents_RepaintNotifyEventHandler(int repaintType);

	[ComImport, Guid("CD6B7A8E-5F92-4BA3-9EBF-4A5B6C7D8E68")]
	public interface ModelView : IModelView
	{
		event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
		event DModelViewEvents_RepaintNotifyEventHandler RepaintNotify;
	}

	[ComImport, Guid("DE7C8B9F-6AA3-4CB4-AFC0-5B6C7D8E9F79")]
	public interface IFrame
	{
		int GetHWnd();
		long GetHWndx64();
		void SetStatusBarText(string Text);
	}

	[ComImport, Guid("EF8D9CA0-7BB4-4DC5-B0D1-6C7D8E9FA08A")]
	public interface Frame : IFrame
	{
	}

	[ComImport, Guid("F09EADB1-8CC5-4ED6-81E2-7D8E9FA0B19B")]
	public interface ICommandManager
	{
		CommandGroup CreateCommandGroup(int UserID, string Title, string ToolTip, string Hint, int Position);
		CommandTab GetCommandTab(int DocumentType, string Name);
		CommandTab AddCommandTab(int DocumentType, string Name);
		bool RemoveCommandGroup(int UserID);
	}

	[ComImport, Guid("01AFBEC2-9DD6-4FE7-92F3-8E9FA0B1C2AC")]
	public interface CommandManager : ICommandManager
	{
	}

	[ComImport, Guid("12B0CFD3-AEE7-4108-A304-9FA0B1C2D3BD")]
	public interface ICommandGroup
	{
		string LargeIconList { get; set; }
		string SmallIconList { get; set; }
		string LargeMainIcon { get; set; }
		string SmallMainIcon { get; set; }
		int ShowInDocumentType { get; set; }
		bool HasToolbar { get; set; }
		bool HasMenu { get; set; }
		bool Activate();
		int AddCommandItem(string Name, int Position, string HintString, string ToolTip, int ImageListIndex, string CallbackFunction, string EnableMethod, int UserID);
		int get_CommandID(int Index);
	}

	[ComImport, Guid("23C1D0E4-BFF8-4219-B415-A0B1C2D3E4CE")]
	public interface CommandGroup : ICommandGroup
	{
	}

	[ComImport, Guid("34D2E1F5-C009-432A-8526-B1C2D3E4F5DF")]
	public interface ICommandTab
	{
		object CommandTabBoxes();
		CommandTabBox AddCommandTabBox();
		bool RemoveCommandTabBox(CommandTabBox Box);
	}

	[ComImport, Guid("45E3F206-D11A-443B-9637-C2D3E4F506E0")]
	public interface CommandTab : ICommandTab
	{
	}

	[ComImport, Guid("56F40317-E22B-454C-A748-D3E4F50617F1")]
	public interface ICommandTabBox
	{
		bool AddCommands(object CommandIDs, object TextDisplayStyles);
		int GetCommands(out object CommandIDs, out object TextDisplayStyles);
	}

	[ComImport, Guid("67051428-F33C-465D-B859-E4F5061728A2")]
	public interface CommandTabBox : ICommandTabBox
	{
	}

	[ComImport, Guid("78162539-044D-476E-896A-F50617283AB3")]
	public interface ITaskpaneView
	{
		object AddControl(string ProgId, string LicenseKey);
		bool DeleteView();
	}

	[ComImport, Guid("8927364A-155E-487F-9A7B-06172839BCC4")]
	public interface TaskpaneView : ITaskpaneView
	{
	}
}
