// Stand-in for Xceed AvalonDock (Extended WPF Toolkit, not served by NuGet here): the layout
// elements that the XAML of the history and file-management windows declare, the members their
// code calls, and the XML layout serializer that ObmeLix/Setting/TLSetting.cs calls. The manager shows
// the layout plainly: a panel splits into columns or rows and each pane is a TabControl; contents
// do not float. The serializer saves the ContentId of each content, pane by pane, and on load
// puts each saved content back into its pane, in the saved order, before it hands it to
// LayoutSerializationCallback.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Linq;
using Xceed.Wpf.AvalonDock.Controls;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace Xceed.Wpf.AvalonDock
{
	[ContentProperty("Layout")]
	public class DockingManager : ContentControl
	{
		private LayoutRoot layout;

		public LayoutRoot Layout
		{
			get { return layout; }
			set
			{
				layout = value;
				layout.Manager = this;
				Content = layout.RootPanel?.CreateView();
			}
		}

		public object ActiveContent
		{
			get { return Panes.Select(pane => pane.SelectedContent).FirstOrDefault(content => content != null && content.IsActive)?.Content; }
			set
			{
				foreach (var content in Panes.SelectMany(pane => pane.Contents).Where(content => content.Content == value))
				{
					// Activating a hidden anchorable shows it.
					if (content is LayoutAnchorable anchorable)
						anchorable.IsVisible = true;
					content.IsActive = content.IsSelected = true;
				}
			}
		}

		public ContextMenu DocumentContextMenu { get; set; }

		// The stand-in docks every content, so there is never a floating window.
		public IEnumerable<LayoutFloatingWindowControl> FloatingWindows
		{
			get { return new LayoutFloatingWindowControl[0]; }
		}

		internal IEnumerable<ILayoutPane> Panes
		{
			get { return layout?.RootPanel?.Panes ?? new ILayoutPane[0]; }
		}
	}
}

namespace Xceed.Wpf.AvalonDock.Controls
{
	public class LayoutFloatingWindowControl : Window
	{
		public ILayoutElement Model { get; protected set; }
	}
}

namespace Xceed.Wpf.AvalonDock.Layout
{
	public interface ILayoutElement
	{
	}

	public interface ILayoutContainer : ILayoutElement
	{
	}

	internal interface ILayoutPane
	{
		IEnumerable<LayoutContent> Contents { get; }
		LayoutContent SelectedContent { get; }
		IList Items { get; }
		bool Accepts(LayoutContent content);
	}

	public abstract class LayoutElement : DependencyObject, ILayoutElement
	{
		public ILayoutContainer Parent { get; internal set; }
	}

	[ContentProperty("Content")]
	public abstract class LayoutContent : LayoutElement
	{
		private string title;
		private object content;
		private bool isSelected;

		public string ContentId { get; set; }
		/// <summary>
		/// Nothing in this stub reads CanClose, CanFloat or CanHide; AvalonDock's controls use them
		/// to offer or withhold closing, floating and hiding.
		/// </summary>
		public bool CanClose { get; set; } = true;
		public bool CanFloat { get; set; } = true;
		public bool CanHide { get; set; } = true;
		public bool IsActive { get; set; }

		public string Title
		{
			get { return title; }
			set { title = value; Changed(); }
		}

		public object Content
		{
			get { return content; }
			set { content = value; Changed(); }
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set { isSelected = value; Changed(); }
		}

		public void Close()
		{
			(Parent as ILayoutPane)?.Items.Remove(this);
		}

		protected void Changed()
		{
			(Parent as LayoutGroupBase)?.Refresh();
		}
	}

	public class LayoutAnchorable : LayoutContent
	{
		private bool isVisible = true;

		public bool IsVisible
		{
			get { return isVisible; }
			set { isVisible = value; Changed(); }
		}
	}

	public class LayoutDocument : LayoutContent
	{
	}

	public abstract class LayoutGroupBase : LayoutElement, ILayoutContainer
	{
		internal Action Refresh = () => { };

		internal abstract FrameworkElement CreateView();

		internal abstract IEnumerable<ILayoutPane> Panes { get; }
	}

	[ContentProperty("Children")]
	public abstract class LayoutGroup<T> : LayoutGroupBase where T : class
	{
		public ObservableCollection<T> Children { get; } = new ObservableCollection<T>();

		protected LayoutGroup()
		{
			Children.CollectionChanged += (sender, e) =>
			{
				foreach (var item in (e.NewItems ?? new T[0]).OfType<LayoutElement>())
					item.Parent = this;
				Refresh();
			};
		}

		public int ChildrenCount
		{
			get { return Children.Count; }
		}
	}

	public abstract class LayoutPaneGroup<T> : LayoutGroup<T>, ILayoutPane where T : LayoutContent
	{
		public LayoutContent SelectedContent
		{
			get { return Children.FirstOrDefault(item => item.IsSelected) ?? Children.LastOrDefault(); }
		}

		public IEnumerable<LayoutContent> Contents
		{
			get { return Children; }
		}

		public IList Items
		{
			get { return Children; }
		}

		public bool Accepts(LayoutContent content)
		{
			return content is T;
		}

		internal override IEnumerable<ILayoutPane> Panes
		{
			get { yield return this; }
		}

		internal override FrameworkElement CreateView()
		{
			var tabs = new TabControl();
			bool updating = false;
			Refresh = () =>
			{
				updating = true;
				tabs.Items.Clear();
				foreach (var content in Children)
				{
					var tab = new TabItem { Header = content.Title, Tag = content };
					if ((content as LayoutAnchorable)?.IsVisible == false)
						tab.Visibility = Visibility.Collapsed;
					tabs.Items.Add(tab);
					tab.Content = content.Content;
					if (content == SelectedContent)
						tabs.SelectedItem = tab;
				}
				updating = false;
			};
			tabs.SelectionChanged += (sender, e) =>
			{
				if (updating || e.OriginalSource != tabs)
					return;
				foreach (var content in Children)
					content.IsActive = false;
				var selected = (tabs.SelectedItem as TabItem)?.Tag as LayoutContent;
				if (selected == null)
					return;
				updating = true;
				foreach (var content in Children)
					content.IsSelected = content == selected;
				selected.IsActive = true;
				updating = false;
			};
			Refresh();
			return tabs;
		}
	}

	public class LayoutDocumentPane : LayoutPaneGroup<LayoutContent>
	{
	}

	public class LayoutAnchorablePane : LayoutPaneGroup<LayoutAnchorable>
	{
		public GridLength DockWidth { get; set; } = new GridLength(1, GridUnitType.Star);
	}

	public class LayoutPanel : LayoutGroup<LayoutGroupBase>
	{
		public Orientation Orientation { get; set; }

		internal override IEnumerable<ILayoutPane> Panes
		{
			get { return Children.SelectMany(child => child.Panes); }
		}

		internal override FrameworkElement CreateView()
		{
			var grid = new Grid();
			Refresh = () =>
			{
				grid.Children.Clear();
				grid.ColumnDefinitions.Clear();
				grid.RowDefinitions.Clear();
				foreach (var child in Children)
				{
					var size = (child as LayoutAnchorablePane)?.DockWidth ?? new GridLength(1, GridUnitType.Star);
					var view = child.CreateView();
					if (Orientation == Orientation.Horizontal)
					{
						grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
						Grid.SetColumn(view, grid.ColumnDefinitions.Count - 1);
					}
					else
					{
						grid.RowDefinitions.Add(new RowDefinition { Height = size });
						Grid.SetRow(view, grid.RowDefinitions.Count - 1);
					}
					grid.Children.Add(view);
				}
			};
			Refresh();
			return grid;
		}
	}

	public class LayoutDocumentPaneGroup : LayoutPanel
	{
	}

	[ContentProperty("RootPanel")]
	public class LayoutRoot : LayoutElement, ILayoutContainer
	{
		private LayoutPanel rootPanel;

		public LayoutPanel RootPanel
		{
			get { return rootPanel; }
			set
			{
				rootPanel = value;
				rootPanel.Parent = this;
				if (Manager != null)
					Manager.Layout = this;
			}
		}

		internal DockingManager Manager { get; set; }
	}

	public abstract class LayoutFloatingWindow : LayoutElement, ILayoutContainer
	{
	}

	public class LayoutDocumentFloatingWindow : LayoutFloatingWindow
	{
		/// <summary>
		/// Nothing in this stub adds to Children, so ChildrenCount stays 0; in AvalonDock these
		/// windows hold the floated document panes.
		/// </summary>
		public IEnumerable<ILayoutElement> Children { get; } = new List<ILayoutElement>();

		public int ChildrenCount
		{
			get { return Children.Count(); }
		}
	}
}

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
	public class LayoutSerializationCallbackEventArgs : CancelEventArgs
	{
		public LayoutSerializationCallbackEventArgs(LayoutContent model)
		{
			Model = model;
		}

		public LayoutContent Model { get; private set; }
	}

	public abstract class LayoutSerializer
	{
		protected LayoutSerializer(DockingManager manager)
		{
			Manager = manager;
		}

		public DockingManager Manager { get; private set; }

		public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

		protected bool Restore(LayoutContent content)
		{
			var args = new LayoutSerializationCallbackEventArgs(content);
			LayoutSerializationCallback?.Invoke(this, args);
			return !args.Cancel;
		}
	}

	public class XmlLayoutSerializer : LayoutSerializer
	{
		public XmlLayoutSerializer(DockingManager manager) : base(manager)
		{
		}

		public void Serialize(string path)
		{
			// Only each pane's ContentIds are written, grouped by pane. AvalonDock's
			// XmlLayoutSerializer writes the whole layout tree, with its orientations and sizes.
			new XElement("Layout", Manager.Panes.Select(pane => new XElement("Pane",
				pane.Contents.Select(content => new XElement(content is LayoutAnchorable ? "Anchorable" : "Document",
					new XAttribute("ContentId", content.ContentId ?? string.Empty)))))).Save(path);
		}

		public void Deserialize(string path)
		{
			// Saved panes are matched to the current panes by position only, and the current panel
			// tree is kept. AvalonDock instead replaces the manager's layout with the one it
			// loads.
			var panes = Manager.Panes.ToList();
			var contents = panes.SelectMany(pane => pane.Contents).ToList();
			var saved = XElement.Load(path).Elements("Pane").ToList();
			for (int index = 0; index < saved.Count && index < panes.Count; index++)
			{
				foreach (var element in saved[index].Elements())
				{
					var id = (string)element.Attribute("ContentId");
					var content = contents.FirstOrDefault(item => item.ContentId == id);
					if (content == null)
						content = element.Name == "Anchorable" ? (LayoutContent)new LayoutAnchorable { ContentId = id } : new LayoutDocument { ContentId = id };
					if (!panes[index].Accepts(content))
						continue;
					(content.Parent as ILayoutPane)?.Items.Remove(content);
					panes[index].Items.Add(content);
					// The callback sees each content in its pane; a cancelled one leaves the layout.
					if (!Restore(content))
						panes[index].Items.Remove(content);
				}
			}
		}
	}
}
