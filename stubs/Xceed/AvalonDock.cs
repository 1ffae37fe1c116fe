// Stand-in for Xceed AvalonDock (Extended WPF Toolkit, not served by NuGet here): the layout
// elements and the XML layout serializer that 002 Setting/TLSetting.cs calls. The serializer saves
// the ContentId of each content, pane by pane, and on load hands each saved content back through
// LayoutSerializationCallback in the saved order.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace Xceed.Wpf.AvalonDock
{
	public class DockingManager : Control
	{
		public LayoutDocumentPaneGroup Layout { get; set; } = new LayoutDocumentPaneGroup();
	}
}

namespace Xceed.Wpf.AvalonDock.Layout
{
	public abstract class LayoutElement
	{
		public LayoutElement Parent { get; internal set; }
	}

	public abstract class LayoutContent : LayoutElement
	{
		public string ContentId { get; set; }
		public string Title { get; set; }
		public object Content { get; set; }
	}

	public class LayoutAnchorable : LayoutContent
	{
	}

	public class LayoutDocument : LayoutContent
	{
	}

	public class LayoutContainer<T> : LayoutElement where T : LayoutElement
	{
		public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

		public LayoutContainer()
		{
			Children.CollectionChanged += (sender, e) =>
			{
				foreach (T item in e.NewItems ?? new T[0])
					item.Parent = this;
			};
		}
	}

	public class LayoutDocumentPane : LayoutContainer<LayoutContent>
	{
	}

	public class LayoutDocumentPaneGroup : LayoutContainer<LayoutDocumentPane>
	{
	}
}

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
	public class LayoutSerializationCallbackEventArgs : EventArgs
	{
		public LayoutSerializationCallbackEventArgs(LayoutContent model)
		{
			Model = model;
		}

		public LayoutContent Model { get; private set; }
		public bool Cancel { get; set; }
	}

	public class XmlLayoutSerializer
	{
		private readonly DockingManager manager;

		public XmlLayoutSerializer(DockingManager manager)
		{
			this.manager = manager;
		}

		public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

		public void Serialize(string path)
		{
			new XElement("Layout", manager.Layout.Children.Select(pane => new XElement("Pane",
				pane.Children.Select(content => new XElement(content is LayoutAnchorable ? "Anchorable" : "Document",
					new XAttribute("ContentId", content.ContentId ?? string.Empty)))))).Save(path);
		}

		public void Deserialize(string path)
		{
			var contents = manager.Layout.Children.SelectMany(pane => pane.Children).ToList();
			var panes = XElement.Load(path).Elements("Pane").ToList();
			for (int index = 0; index < panes.Count; index++)
			{
				if (manager.Layout.Children.Count <= index)
					manager.Layout.Children.Add(new LayoutDocumentPane());
				var pane = manager.Layout.Children[index];
				foreach (var element in panes[index].Elements())
				{
					var id = (string)element.Attribute("ContentId");
					var content = contents.FirstOrDefault(item => item.ContentId == id);
					if (content == null)
						content = element.Name == "Anchorable" ? (LayoutContent)new LayoutAnchorable { ContentId = id } : new LayoutDocument { ContentId = id };
					var args = new LayoutSerializationCallbackEventArgs(content);
					LayoutSerializationCallback?.Invoke(this, args);
					if (args.Cancel)
						continue;
					(content.Parent as LayoutDocumentPane)?.Children.Remove(content);
					pane.Children.Add(content);
				}
			}
		}
	}
}
