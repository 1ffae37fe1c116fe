// Stand-in for WPF.JoshSmith's ListViewDragDropManager<T> (Josh Smith's WPF library, not served by
// NuGet here): a row of the ListView is dragged onto another row to move its item within the
// ObservableCollection<T> bound as the ItemsSource. Only the constructor that
// ObmeLix/UI/Main/Setting/SolidWorksAddinView.xaml.cs calls, and the mouse helper that the library keeps in
// WPF.JoshSmith.Controls.Utilities (the mouse position is read from the cursor, as Mouse.GetPosition
// is not updated during a drag).
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WPF.JoshSmith.Controls.Utilities;

namespace WPF.JoshSmith.ServiceProviders.UI
{
	public class ListViewDragDropManager<ItemType> where ItemType : class
	{
		private readonly ListView listView;
		private Point startPoint;
		private int dragIndex = -1;

		public ListViewDragDropManager(ListView listView)
		{
			this.listView = listView;
			listView.AllowDrop = true;
			listView.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
			listView.PreviewMouseMove += OnPreviewMouseMove;
			listView.DragOver += OnDragOver;
			listView.Drop += OnDrop;
		}

		private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			startPoint = MouseUtilities.GetMousePosition(listView);
			dragIndex = GetIndexUnderMouse();
		}

		private void OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (dragIndex < 0 || e.LeftButton != MouseButtonState.Pressed)
				return;
			var diff = MouseUtilities.GetMousePosition(listView) - startPoint;
			if (Math.Abs(diff.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(diff.Y) < SystemParameters.MinimumVerticalDragDistance)
				return;

			var item = listView.Items[dragIndex] as ItemType;
			dragIndex = -1;
			if (item != null)
			{
				DragDrop.DoDragDrop(listView, new DataObject(typeof(ItemType), item), DragDropEffects.Move);
			}
		}

		private void OnDragOver(object sender, DragEventArgs e)
		{
			e.Effects = e.Data.GetDataPresent(typeof(ItemType)) ? DragDropEffects.Move : DragDropEffects.None;
			e.Handled = true;
		}

		private void OnDrop(object sender, DragEventArgs e)
		{
			var items = listView.ItemsSource as ObservableCollection<ItemType>;
			var item = e.Data.GetData(typeof(ItemType)) as ItemType;
			if (items == null || item == null)
				return;

			var oldIndex = items.IndexOf(item);
			var newIndex = GetIndexUnderMouse();
			// Below the last row moves the item to the end.
			if (newIndex < 0)
				newIndex = items.Count - 1;
			if (oldIndex >= 0 && oldIndex != newIndex)
			{
				items.Move(oldIndex, newIndex);
			}
			e.Effects = DragDropEffects.Move;
			e.Handled = true;
		}

		private int GetIndexUnderMouse()
		{
			for (int index = 0; index < listView.Items.Count; index++)
			{
				var row = listView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
				if (row != null && VisualTreeHelper.GetDescendantBounds(row).Contains(MouseUtilities.GetMousePosition(row)))
					return index;
			}
			return -1;
		}
	}
}

namespace WPF.JoshSmith.Controls.Utilities
{
	public static class MouseUtilities
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct Win32Point
		{
			public int X;
			public int Y;
		}

		[DllImport("user32.dll")]
		private static extern bool GetCursorPos(ref Win32Point pt);

		/// <summary>
		/// Cursor position relative to the given element.
		/// </summary>
		public static Point GetMousePosition(Visual relativeTo)
		{
			var pt = new Win32Point();
			GetCursorPos(ref pt);
			return relativeTo.PointFromScreen(new Point(pt.X, pt.Y));
		}
	}
}
