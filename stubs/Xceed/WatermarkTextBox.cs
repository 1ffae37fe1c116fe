// Stand-in for Xceed.Wpf.Toolkit.WatermarkTextBox (Extended WPF Toolkit, not served by NuGet
// here): a TextBox with a Watermark property, shown as its tooltip.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.Toolkit
{
	public class WatermarkTextBox : TextBox
	{
		public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
			"Watermark", typeof(object), typeof(WatermarkTextBox), new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).ToolTip = e.NewValue));

		public object Watermark
		{
			get { return GetValue(WatermarkProperty); }
			set { SetValue(WatermarkProperty, value); }
		}
	}
}
