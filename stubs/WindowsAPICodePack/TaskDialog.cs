// Stand-in for the TaskDialog part of Windows API Code Pack (Microsoft.WindowsAPICodePack.Dialogs),
// which NuGet does not serve here. Only the members that TLLibCommon/Common/Message.cs calls: a WinForms
// dialog with the instruction, the text, one button per command link, an optional Cancel button
// and the footer check box.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum TaskDialogResult
	{
		Cancel = 8,
		CustomButtonClicked = 256
	}

	[Flags]
	public enum TaskDialogStandardButtons
	{
		None = 0,
		Cancel = 8
	}

	public enum TaskDialogStandardIcon
	{
		None = 0,
		Shield = 65532,
		Warning = 65535
	}

	public abstract class TaskDialogControl
	{
		protected TaskDialogControl(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public abstract class TaskDialogButtonBase : TaskDialogControl
	{
		protected TaskDialogButtonBase(string name, string text) : base(name)
		{
			Text = text;
		}

		public string Text { get; set; }

		public bool Default { get; set; }

		public event EventHandler Click;

		internal void RaiseClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
		}
	}

	public class TaskDialogCommandLink : TaskDialogButtonBase
	{
		public TaskDialogCommandLink(string name, string text) : base(name, text)
		{
		}
	}

	public class DialogControlCollection<T> : Collection<T> where T : TaskDialogControl
	{
	}

	public class TaskDialog : IDisposable
	{
		private Form form;
		private bool clicked;

		public IntPtr OwnerWindowHandle { get; set; }
		public string Caption { get; set; }
		public string InstructionText { get; set; }
		public string Text { get; set; }
		/// <summary>
		/// Show keeps Icon and FooterIcon but never draws them in this stub, whereas the library
		/// shows the standard icon in the dialog.
		/// </summary>
		public TaskDialogStandardIcon Icon { get; set; }
		public string FooterText { get; set; }
		public TaskDialogStandardIcon FooterIcon { get; set; }
		public TaskDialogStandardButtons StandardButtons { get; set; }
		public string FooterCheckBoxText { get; set; }
		public bool? FooterCheckBoxChecked { get; set; }
		public DialogControlCollection<TaskDialogControl> Controls { get; } = new DialogControlCollection<TaskDialogControl>();

		public TaskDialogResult Show()
		{
			clicked = false;
			using (form = new Form { Text = Caption ?? string.Empty, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterScreen, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink })
			{
				var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
				form.Controls.Add(panel);
				if (!string.IsNullOrEmpty(InstructionText)) panel.Controls.Add(new Label { Text = InstructionText, AutoSize = true, Font = new Font(form.Font, FontStyle.Bold) });
				if (!string.IsNullOrEmpty(Text)) panel.Controls.Add(new Label { Text = Text, AutoSize = true, MaximumSize = new Size(480, 0) });
				foreach (TaskDialogControl control in Controls)
				{
					var link = control as TaskDialogButtonBase;
					if (link == null) continue;
					// Each command link becomes a plain WinForms button named after the link,
					// whereas the library draws native command-link buttons.
					var button = new Button { Text = link.Text, AutoSize = true, Name = link.Name };
					button.Click += (s, e) => { clicked = true; link.RaiseClick(); };
					panel.Controls.Add(button);
					if (link.Default) form.AcceptButton = button;
				}
				CheckBox check = null;
				if (!string.IsNullOrEmpty(FooterCheckBoxText))
				{
					check = new CheckBox { Text = FooterCheckBoxText, AutoSize = true, Checked = FooterCheckBoxChecked.GetValueOrDefault(false) };
					panel.Controls.Add(check);
				}
				if (!string.IsNullOrEmpty(FooterText)) panel.Controls.Add(new Label { Text = FooterText, AutoSize = true });
				if (StandardButtons.HasFlag(TaskDialogStandardButtons.Cancel))
				{
					var cancel = new Button { Text = "キャンセル", DialogResult = DialogResult.Cancel, AutoSize = true };
					panel.Controls.Add(cancel);
					form.CancelButton = cancel;
				}
				IWin32Window owner = OwnerWindowHandle != IntPtr.Zero ? new OwnerWindow(OwnerWindowHandle) : null;
				form.ShowDialog(owner);
				if (check != null) FooterCheckBoxChecked = check.Checked;
			}
			form = null;
			return clicked ? TaskDialogResult.CustomButtonClicked : TaskDialogResult.Cancel;
		}

		public void Close()
		{
			if (form != null) form.DialogResult = DialogResult.OK;
		}

		public void Dispose()
		{
			form?.Dispose();
		}

		private class OwnerWindow : IWin32Window
		{
			public OwnerWindow(IntPtr handle)
			{
				Handle = handle;
			}

			public IntPtr Handle { get; private set; }
		}
	}
}
