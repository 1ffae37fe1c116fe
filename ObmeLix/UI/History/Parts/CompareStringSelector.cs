/*
 * Picks the list template for a CompareString by its status: additions use the "additems"
 * resource, and any other non-equal status uses "deleteitems". Equal runs and non-CompareString
 * items get null.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObmeLix.UI.History.Parts
{
	public class CompareStringSelector : DataTemplateSelector
	{
		/// <summary>
		/// 戻り値を変更
		/// http://stackoverflow.com/questions/3940297/wpf-treeview-with-datatemplateselector
		/// </summary>
		/// <param name="item"></param>
		/// <param name="container"></param>
		/// <returns></returns>
		public override DataTemplate SelectTemplate(Object item, DependencyObject container)
		{
			CompareString comString = item as CompareString;
			if (comString == null) return null;

			if (comString.Status == ObmeLix.Common.DiffStatus.eEqual) {
				return null;
			}
			else if (comString.Status == ObmeLix.Common.DiffStatus.eAdd) {
				// The resource is looked up from the container upward; FindResource throws if
				// neither key is found.
				return (DataTemplate)((FrameworkElement)container).FindResource("additems");
			}
			else {
				return (DataTemplate)((FrameworkElement)container).FindResource("deleteitems");
			}
		}
	}
}
