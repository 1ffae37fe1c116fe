/*
 * Extension helpers for joining sequences into text, parsing text to ulong, converting between
 * GDI+ Bitmap and WPF BitmapSource, and cutting a string into fixed-length pieces. The image
 * conversions log failures and return null rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ObmeLix.Common
{
	// 各種メソッドの拡張
	// 　管理しづらく微妙にややこしいので、別クラスに表現する。本来は非常によくない

	public static class MethodEx
	{
		public static string JoinString<T>(this IEnumerable<T> values, string separator, Func<T, string> converter = null)
		{
			if (converter == null)
			{
				// Without a converter, string.Join formats each element with its own ToString.
				return string.Join(separator, values);
			}
			else
			{
				var texts = new List<string>();
				foreach (var val in values)
					texts.Add(converter(val));
				return string.Join(separator, texts);
			}
		}

		public static ulong ToUInt64(this string text)
		{
			// Null, invalid or out-of-range text all return 0, so they cannot be told apart from a
			// real "0".
			return ulong.TryParse(text, out ulong v) ? v : 0;
		}

		public static BitmapSource ToBitmapSource(this System.Drawing.Bitmap bitmap)
		{
			if (bitmap == null) return null;

			// The lock keeps concurrent conversions of the same Bitmap instance from calling
			// GetHbitmap at once.
			lock (bitmap)
			{
				IntPtr hBitmap = bitmap.GetHbitmap();

				try
				{
					return Imaging.CreateBitmapSourceFromHBitmap(
						hBitmap,
						IntPtr.Zero,
						System.Windows.Int32Rect.Empty,
						BitmapSizeOptions.FromEmptyOptions());
				}
				catch (Exception ex)
				{
					Log.WriteLine(ex);
					return null;
				}
				finally
				{
					// GetHbitmap creates a GDI handle that the caller owns; finally releases it on
					// success or failure.
					Native.DeleteObject(hBitmap);
				}
			}
		}

		public static System.Drawing.Bitmap ToBitmap(this BitmapSource source)
		{
			if (source == null) return null;

			try
			{
				var width = source.PixelWidth;
				var height = source.PixelHeight;
				var stride = source.PixelWidth * (source.Format.BitsPerPixel / 8);

				var pixels = new byte[stride * height];

				if (!Utility.CopyPixels(source, pixels, stride, 0)) return null;

				// 色空間を変換
				var img = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
				System.Drawing.Imaging.BitmapData bitmapData = null;
				try
				{
					bitmapData = img.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
					Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
				}
				catch
				{
					// The half-built bitmap is disposed and the error is rethrown to the outer
					// catch, which returns null.
					img.Dispose();
					img = null;
					throw;
				}
				finally
				{
					if (img != null && bitmapData != null)
					{
						img.UnlockBits(bitmapData);
					}
				}
				return img;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex);
				return null;
			}
		}

		public static string[] SubstringAtCount(this string self, int count)
		{
			var ret = new List<string>();
			// Worked example: "abcdefg" with count 3 gives max 3 and the pieces "abc", "def", "g";
			// an empty string returns an empty array.
			var max = Math.Ceiling((double)self.Length / count);
			for (int i = 0; i < max; i++)
			{
				var pos = count * i;
				if (self.Length <= pos) break;
				if (self.Length < pos + count)
				{
					ret.Add(self.Substring(pos));
				}
				else
				{
					ret.Add(self.Substring(pos, count));
				}
			}
			return ret.ToArray();
		}
	}
}
