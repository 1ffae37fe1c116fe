// Stand-in for the few WPF PresentationCore types that non-UI classes of the project hold in
// fields (Const's progress brushes, UserSettingData's colours, and TLLibCompare through it).
// Mono has no WPF, and a class with a field of a type it cannot load does not load at all; this
// assembly is copied next to the tests only, so that those classes load under Mono. WPF itself is
// not rebuilt: only the members these classes call.
using System;
using System.Globalization;

namespace System.Windows.Media
{
	public struct Color
	{
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public static Color FromArgb(byte a, byte r, byte g, byte b)
		{
			return new Color { A = a, R = r, G = g, B = b };
		}

		public static Color FromRgb(byte r, byte g, byte b)
		{
			return FromArgb(255, r, g, b);
		}

		public override string ToString()
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
		}
	}

	public class SolidColorBrush
	{
		public SolidColorBrush(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }
	}

	public class ColorConverter
	{
		/// <summary>"#RGB", "#RRGGBB", "#AARRGGBB" or a known colour name.</summary>
		public static object ConvertFromString(string value)
		{
			string text = value.Trim();
			if (text.StartsWith("#"))
			{
				string hex = text.Substring(1);
				if (hex.Length == 3) hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
				uint argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				if (hex.Length == 6) argb |= 0xFF000000;
				return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
			}
			System.Drawing.Color known = System.Drawing.Color.FromName(text);
			if (!known.IsKnownColor) throw new FormatException(value);
			return Color.FromArgb(known.A, known.R, known.G, known.B);
		}
	}
}
