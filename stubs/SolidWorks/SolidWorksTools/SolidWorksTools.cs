// Stand-in for SolidWorksTools.dll of the SOLIDWORKS API SDK: the attribute that an add-in's
// registration reads, and the helper that writes an embedded bitmap to a file for the host's
// command and task pane icons.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SolidWorksTools
{
	[AttributeUsage(AttributeTargets.Class)]
	public class SwAddinAttribute : Attribute
	{
		public string Description { get; set; }
		public string Title { get; set; }
		public bool LoadAtStartup { get; set; }
	}
}

namespace SolidWorksTools.File
{
	public class BitmapHandler : IDisposable
	{
		private readonly List<string> files = new List<string>();

		/// <summary>Writes the manifest resource to a temporary file and returns its path; the file is deleted on Dispose.</summary>
		public string CreateFileFromResourceBitmap(string fileName, Assembly assembly)
		{
			using (Stream stream = assembly.GetManifestResourceStream(fileName))
			{
				if (stream == null) return string.Empty;
				string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(fileName));
				using (FileStream file = System.IO.File.Create(path))
				{
					stream.CopyTo(file);
				}
				files.Add(path);
				return path;
			}
		}

		public void Dispose()
		{
			foreach (string path in files)
			{
				try { System.IO.File.Delete(path); } catch (IOException) { }
			}
			files.Clear();
		}
	}
}
