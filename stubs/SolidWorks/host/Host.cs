// Stand-in host that plays SOLIDWORKS for the add-in TLSWAddin; SOLIDWORKS is a whole CAD host and
// is not rebuilt. It creates the SldWorks object, calls ConnectToSW, shows the add-in's command
// group as a toolbar and the task pane control that AddControl asks for in a WinForms form, opens
// documents (File > Open, or the paths given on the command line) so that the document events
// fire, and calls DisconnectFromSW when the form closes. A document is only its path: nothing of
// the file is read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swpublished;

namespace SldWorksHost
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			// There is no COM registration here: CreateObject finds the add-in's servers by their
			// ProgId among the loaded assemblies.
			Assembly.Load("ObmeLix.Interface");
			Application.EnableVisualStyles();
			using (HostForm form = new HostForm())
			{
				form.Load += (s, e) =>
				{
					form.Connect(new TLSWAddin.SwAddin());
					foreach (string path in args) form.App.OpenDoc(path, HostApp.GetDocType(path));
				};
				Application.Run(form);
			}
		}
	}

	public class HostForm : Form
	{
		private readonly ToolStrip toolbar = new ToolStrip();
		private readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
		private readonly ListBox documents = new ListBox { Dock = DockStyle.Fill };
		private ISwAddin addin;

		public HostForm()
		{
			Text = "SOLIDWORKS";
			Width = 1000;
			Height = 700;
			App = new HostApp(this);
			TaskPane = new Panel { Dock = DockStyle.Right, Width = 360 };
			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("ファイル");
			file.DropDownItems.Add("開く", null, (s, e) => OpenFile());
			file.DropDownItems.Add("閉じる", null, (s, e) => App.QuitDoc(App.IActiveDoc2?.GetPathName()));
			menu.Items.Add(file);
			StatusStrip statusbar = new StatusStrip();
			statusbar.Items.Add(status);
			documents.SelectedIndexChanged += (s, e) =>
			{
				int errors = 0;
				if (documents.SelectedItem != null) App.ActivateDoc2((string)documents.SelectedItem, true, ref errors);
			};
			Controls.Add(documents);
			Controls.Add(TaskPane);
			Controls.Add(toolbar);
			Controls.Add(menu);
			Controls.Add(statusbar);
			MainMenuStrip = menu;
			Application.Idle += UpdateCommands;
		}

		public HostApp App { get; private set; }

		/// <summary>The panel that holds the task pane controls.</summary>
		public Panel TaskPane { get; private set; }

		public ToolStrip Toolbar { get { return toolbar; } }

		public string StatusText
		{
			get { return status.Text; }
			set { status.Text = value; }
		}

		public bool Connect(ISwAddin addin)
		{
			this.addin = addin;
			return addin.ConnectToSW(App, 1);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Application.Idle -= UpdateCommands;
			addin?.DisconnectFromSW();
			addin = null;
			base.OnFormClosed(e);
		}

		private void OpenFile()
		{
			using (OpenFileDialog dialog = new OpenFileDialog { Filter = "SOLIDWORKS (*.sldprt;*.sldasm;*.slddrw)|*.sldprt;*.sldasm;*.slddrw" })
			{
				if (dialog.ShowDialog(this) == DialogResult.OK) App.OpenDoc(dialog.FileName, HostApp.GetDocType(dialog.FileName));
			}
		}

		internal void AddCommands(HostCommandGroup group)
		{
			foreach (HostCommandItem item in group.Items)
			{
				ToolStripButton button = new ToolStripButton(item.Name) { ToolTipText = item.ToolTip, Tag = item };
				button.Click += (s, e) => App.Callback(item.Callback);
				toolbar.Items.Add(button);
			}
		}

		internal void RemoveCommands(HostCommandGroup group)
		{
			foreach (ToolStripItem button in toolbar.Items.Cast<ToolStripItem>().Where(b => group.Items.Contains(b.Tag)).ToArray())
			{
				toolbar.Items.Remove(button);
			}
		}

		/// <summary>Each command is enabled by its enable method, as SOLIDWORKS asks before showing it.</summary>
		private void UpdateCommands(object sender, EventArgs e)
		{
			foreach (ToolStripItem button in toolbar.Items)
			{
				HostCommandItem item = button.Tag as HostCommandItem;
				if (item != null) button.Enabled = Convert.ToInt32(App.Callback(item.Enable) ?? 0) != 0;
			}
		}

		internal void RefreshDocuments()
		{
			documents.Items.Clear();
			documents.Items.AddRange(App.Documents.Select(d => (object)d.GetPathName()).ToArray());
		}
	}

	public class HostApp : SldWorks
	{
		private readonly HostForm form;
		private readonly HostFrame frame;
		private readonly HostCommandManager commandManager;
		private object callbacks;
		private HostDoc active;

		public HostApp(HostForm form)
		{
			this.form = form;
			frame = new HostFrame(form);
			commandManager = new HostCommandManager(form);
			Documents = new List<HostDoc>();
		}

		public List<HostDoc> Documents { get; private set; }

		public HostCommandManager CommandManager { get { return commandManager; } }

		public event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
		public event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;
		public event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
		public event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;
		public event DSldWorksEvents_FileOpenPreNotifyEventHandler FileOpenPreNotify;
		public event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;

		public static int GetDocType(string path)
		{
			switch (Path.GetExtension(path).ToUpperInvariant())
			{
				case ".SLDPRT": return 1;
				case ".SLDASM": return 2;
				case ".SLDDRW": return 3;
				default: return 0;
			}
		}

		/// <summary>Calls a method of the add-in's callback object by name, as a command item names it.</summary>
		public object Callback(string name)
		{
			MethodInfo method = callbacks?.GetType().GetMethod(name, Type.EmptyTypes);
			return method?.Invoke(callbacks, null);
		}

		public ModelDoc2 IActiveDoc2 { get { return active; } }

		public TaskpaneView CreateTaskpaneView2(string Bitmap, string ToolTip)
		{
			return new HostTaskpaneView(form);
		}

		public object Frame() { return frame; }

		public Frame IFrameObject() { return frame; }

		/// <summary>
		/// Cookie is ignored here, and every caller gets the one command manager, where SOLIDWORKS
		/// ties the manager to the add-in that the cookie names.
		/// </summary>
		public CommandManager GetCommandManager(int Cookie) { return commandManager; }

		public object GetFirstDocument() { return Documents.FirstOrDefault(); }

		public object OpenDoc(string FileName, int Type)
		{
			HostDoc doc = Find(FileName);
			if (doc == null)
			{
				FileOpenPreNotify?.Invoke(FileName);
				if (!File.Exists(FileName)) return null;
				switch (Type)
				{
					case 1: doc = new HostPartDoc(this, FileName); break;
					case 2: doc = new HostAssemblyDoc(this, FileName); break;
					case 3: doc = new HostDrawingDoc(this, FileName); break;
					default: return null;
				}
				Documents.Add(doc);
				FileOpenPostNotify?.Invoke(FileName);
				DocumentLoadNotify2?.Invoke(Path.GetFileName(FileName), FileName);
				form.RefreshDocuments();
			}
			Activate(doc);
			return doc;
		}

		public bool SetAddinCallbackInfo(int ModuleHandle, object AddinCallbacks, int AddinID)
		{
			callbacks = AddinCallbacks;
			return true;
		}

		public EnumDocuments2 EnumDocuments2() { return new HostEnumDocuments(Documents); }

		public object ActivateDoc2(string Name, bool Silent, ref int Errors)
		{
			// Silent is ignored and Errors is never set, so it keeps the value the caller passed,
			// where SOLIDWORKS reports a failure through it; a name that is not open gives null.
			HostDoc doc = Find(Name);
			if (doc != null) Activate(doc);
			return doc;
		}

		public object GetOpenDocSpec(string FileName) { return new HostDocumentSpecification(FileName); }

		public ModelDoc2 OpenDoc7(object Specification)
		{
			HostDocumentSpecification spec = (HostDocumentSpecification)Specification;
			return (ModelDoc2)OpenDoc(spec.FileName, spec.DocumentType);
		}

		public void QuitDoc(string Name)
		{
			HostDoc doc = Find(Name);
			if (doc == null) return;
			Documents.Remove(doc);
			doc.Destroy();
			form.RefreshDocuments();
			Activate(Documents.LastOrDefault());
		}

		public void SendMsgToUser(string Message) { MessageBox.Show(form, Message); }

		private HostDoc Find(string path)
		{
			return Documents.FirstOrDefault(d => !string.IsNullOrEmpty(path) && string.Equals(d.GetPathName(), path, StringComparison.OrdinalIgnoreCase));
		}

		private void Activate(HostDoc doc)
		{
			if (active == doc) return;
			active = doc;
			ActiveDocChangeNotify?.Invoke();
			ActiveModelDocChangeNotify?.Invoke();
		}
	}

	public abstract class HostDoc : ModelDoc2, ModelDocExtension
	{
		private readonly HostApp app;
		private readonly string path;
		private readonly int type;

		protected HostDoc(HostApp app, string path, int type)
		{
			this.app = app;
			this.path = path;
			this.type = type;
			View = new HostModelView();
			Visible = true;
		}

		public HostModelView View { get; private set; }

		public bool Visible { get; set; }

		public string GetPathName() { return path; }

		public object GetNext()
		{
			int index = app.Documents.IndexOf(this);
			return index >= 0 && index + 1 < app.Documents.Count ? app.Documents[index + 1] : null;
		}

		public object GetFirstModelView() { return View; }

		/// <summary>
		/// SOLIDWORKS returns true while the document has unsaved changes; this stub always returns
		/// false.
		/// </summary>
		public bool GetSaveFlag() { return false; }

		int IModelDoc2.GetType() { return type; }

		public ModelDocExtension Extension { get { return this; } }

		/// <summary>
		/// SOLIDWORKS lists the files that the document references; this stub always returns an
		/// empty array.
		/// </summary>
		public object GetDependencies2(bool Traverseflag, bool Searchflag, bool AddReadOnlyInfo) { return new string[0]; }

		/// <summary>Command 2 is Save: the document reports that it was saved.</summary>
		public bool RunCommand(int CommandID, string NewTitle)
		{
			if (CommandID != 2 || string.IsNullOrEmpty(path)) return false;
			// Only the save event is raised and no file is written, where SOLIDWORKS saves the
			// document.
			Saved(path);
			return true;
		}

		public abstract void Saved(string fileName);

		internal virtual void Destroy()
		{
			View.Destroy();
		}
	}

	public class HostPartDoc : HostDoc, PartDoc
	{
		public HostPartDoc(HostApp app, string path) : base(app, path, 1) { }

		public event DPartDocEvents_FileSavePostNotifyEventHandler FileSavePostNotify;
		public event DPartDocEvents_DestroyNotifyEventHandler DestroyNotify;

		public override void Saved(string fileName) { FileSavePostNotify?.Invoke(0, fileName); }

		internal override void Destroy()
		{
			base.Destroy();
			DestroyNotify?.Invoke();
		}
	}

	public class HostAssemblyDoc : HostDoc, AssemblyDoc
	{
		public HostAssemblyDoc(HostApp app, string path) : base(app, path, 2) { }

		public event DAssemblyDocEvents_FileSavePostNotifyEventHandler FileSavePostNotify;
		public event DAssemblyDocEvents_DestroyNotifyEventHandler DestroyNotify;

		public override void Saved(string fileName) { FileSavePostNotify?.Invoke(0, fileName); }

		internal override void Destroy()
		{
			base.Destroy();
			DestroyNotify?.Invoke();
		}
	}

	public class HostDrawingDoc : HostDoc, DrawingDoc
	{
		public HostDrawingDoc(HostApp app, string path) : base(app, path, 3) { }

		public event DDrawingDocEvents_FileSavePostNotifyEventHandler FileSavePostNotify;
		public event DDrawingDocEvents_DestroyNotifyEventHandler DestroyNotify;

		public override void Saved(string fileName) { FileSavePostNotify?.Invoke(0, fileName); }

		internal override void Destroy()
		{
			base.Destroy();
			DestroyNotify?.Invoke();
		}
	}

	public class HostModelView : ModelView
	{
		public event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
		public event DModelViewEvents_RepaintNotifyEventHandler RepaintNotify;

		/// <summary>
		/// Each document here has one view, so there is never a next one, where SOLIDWORKS returns
		/// the document's further views.
		/// </summary>
		public object GetNext() { return null; }

		internal void Destroy()
		{
			DestroyNotify2?.Invoke(0);
		}
	}

	public class HostEnumDocuments : EnumDocuments2
	{
		private readonly HostDoc[] documents;
		private int index;

		public HostEnumDocuments(IEnumerable<HostDoc> documents)
		{
			this.documents = documents.ToArray();
		}

		public void Next(int celt, out ModelDoc2 rgelt, ref int pceltFetched)
		{
			rgelt = index < documents.Length ? documents[index++] : null;
			pceltFetched = rgelt == null ? 0 : 1;
		}

		public void Reset() { index = 0; }
	}

	public class HostDocumentSpecification : IDocumentSpecification
	{
		public HostDocumentSpecification(string fileName)
		{
			FileName = fileName;
			DocumentType = HostApp.GetDocType(fileName);
		}

		public string FileName { get; private set; }
		public int DocumentType { get; set; }
		public bool Silent { get; set; }
	}

	public class HostFrame : Frame
	{
		private readonly HostForm form;

		public HostFrame(HostForm form) { this.form = form; }

		public int GetHWnd() { return form.Handle.ToInt32(); }

		public long GetHWndx64() { return form.Handle.ToInt64(); }

		public void SetStatusBarText(string Text) { form.StatusText = Text; }
	}

	public class HostTaskpaneView : TaskpaneView
	{
		private readonly HostForm form;
		private Control control;

		public HostTaskpaneView(HostForm form) { this.form = form; }

		/// <summary>Creates the control by its ProgId and docks it in the task pane.</summary>
		public object AddControl(string ProgId, string LicenseKey)
		{
			control = Microsoft.VisualBasic.Interaction.CreateObject(ProgId) as Control;
			if (control == null) return null;
			control.Dock = DockStyle.Fill;
			form.TaskPane.Controls.Add(control);
			return control;
		}

		public bool DeleteView()
		{
			if (control == null) return false;
			form.TaskPane.Controls.Remove(control);
			control.Dispose();
			control = null;
			return true;
		}
	}

	public class HostCommandManager : CommandManager
	{
		private readonly HostForm form;
		private readonly List<HostCommandTab> tabs = new List<HostCommandTab>();

		public HostCommandManager(HostForm form)
		{
			this.form = form;
			Groups = new Dictionary<int, HostCommandGroup>();
		}

		public Dictionary<int, HostCommandGroup> Groups { get; private set; }

		public CommandGroup CreateCommandGroup(int UserID, string Title, string ToolTip, string Hint, int Position)
		{
			// Title, ToolTip, Hint and Position are ignored, where SOLIDWORKS shows the title as
			// the menu and toolbar name; a second group with the same UserID replaces the first in
			// Groups.
			HostCommandGroup group = new HostCommandGroup(form);
			Groups[UserID] = group;
			return group;
		}

		public CommandTab GetCommandTab(int DocumentType, string Name)
		{
			return tabs.FirstOrDefault(t => t.DocumentType == DocumentType && t.Name == Name);
		}

		public CommandTab AddCommandTab(int DocumentType, string Name)
		{
			// Tabs are kept only for GetCommandTab and are never shown, where SOLIDWORKS adds them
			// to its CommandManager ribbon.
			HostCommandTab tab = new HostCommandTab(DocumentType, Name);
			tabs.Add(tab);
			return tab;
		}

		public bool RemoveCommandGroup(int UserID)
		{
			HostCommandGroup group;
			if (!Groups.TryGetValue(UserID, out group)) return false;
			form.RemoveCommands(group);
			Groups.Remove(UserID);
			return true;
		}
	}

	public class HostCommandItem
	{
		public string Name;
		public string ToolTip;
		public string Callback;
		public string Enable;
		public int UserID;
	}

	public class HostCommandGroup : CommandGroup
	{
		private readonly HostForm form;

		public HostCommandGroup(HostForm form)
		{
			this.form = form;
			Items = new List<HostCommandItem>();
		}

		public List<HostCommandItem> Items { get; private set; }
		public string LargeIconList { get; set; }
		public string SmallIconList { get; set; }
		public string LargeMainIcon { get; set; }
		public string SmallMainIcon { get; set; }
		public int ShowInDocumentType { get; set; }
		public bool HasToolbar { get; set; }
		public bool HasMenu { get; set; }

		public int AddCommandItem(string Name, int Position, string HintString, string ToolTip, int ImageListIndex, string CallbackFunction, string EnableMethod, int UserID)
		{
			// Position, HintString and ImageListIndex are dropped and the icon lists are never
			// read, so buttons show only their names, unlike SOLIDWORKS.
			Items.Add(new HostCommandItem { Name = Name, ToolTip = ToolTip, Callback = CallbackFunction, Enable = EnableMethod, UserID = UserID });
			return Items.Count - 1;
		}

		public bool Activate()
		{
			// HasMenu is ignored and no menu item is built, while SOLIDWORKS adds the group to its
			// menus.
			if (HasToolbar) form.AddCommands(this);
			return true;
		}

		public int get_CommandID(int Index) { return Items[Index].UserID; }
	}

	public class HostCommandTab : CommandTab
	{
		private readonly List<HostCommandTabBox> boxes = new List<HostCommandTabBox>();

		public HostCommandTab(int documentType, string name)
		{
			DocumentType = documentType;
			Name = name;
		}

		public int DocumentType { get; private set; }
		public string Name { get; private set; }

		public object CommandTabBoxes() { return boxes.Cast<object>().ToArray(); }

		public CommandTabBox AddCommandTabBox()
		{
			HostCommandTabBox box = new HostCommandTabBox();
			boxes.Add(box);
			return box;
		}

		public bool RemoveCommandTabBox(CommandTabBox Box) { return boxes.Remove((HostCommandTabBox)Box); }
	}

	public class HostCommandTabBox : CommandTabBox
	{
		private object ids = new int[0];
		private object styles = new int[0];

		public bool AddCommands(object CommandIDs, object TextDisplayStyles)
		{
			ids = CommandIDs;
			styles = TextDisplayStyles;
			return true;
		}

		public int GetCommands(out object CommandIDs, out object TextDisplayStyles)
		{
			CommandIDs = ids;
			TextDisplayStyles = styles;
			return ((Array)ids).Length;
		}
	}
}
