// Stand-in for the product's native out-of-process COM server TLNative (not in the code base). It
// does the work its callers in TLLibCommon/Wrapper/Property.cs describe on plain files: the file's text
// lines, its file-system properties by canonical name (through TLLibNative.Utility) and both as
// index data. Property handlers and IFilters have no counterpart here: there are no custom
// properties, and a file that does not read as text has no text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace TLNativeLib
{
	[ComVisible(true)]
	[ProgId("ZallevelObmeLix.TLNative")]
	[ClassInterface(ClassInterfaceType.None)]
	public class TLNative : ITLNative
	{
		/// <summary>The file-system properties GetSystemProperties answers, in this order.</summary>
		private static readonly string[] SystemNames =
		{
			"System.FileName",
			"System.ItemNameDisplay",
			"System.ItemPathDisplay",
			"System.ItemFolderPathDisplay",
			"System.ItemTypeText",
			"System.Size",
			"System.DateModified",
			"System.DateCreated",
		};

		private readonly TLLibNative.Utility utility = new TLLibNative.Utility();

		/// <summary>Bytes of the strings handed out by the last call; nothing else is held.</summary>
		private ulong answerSize = 0;

		public void GetMemoryUsage(out ulong pMemoryUsage)
		{
			pMemoryUsage = answerSize;
		}

		public void GetSystemProperties(string FilePath, bool LogFlg, out object pNameList, out object pTextList)
		{
			string[] texts = ReadSystemProperties(FilePath, SystemNames);
			string[] names = SystemNames.Where((name, i) => texts[i].Length != 0).ToArray();
			Answer(names, texts.Where(text => text.Length != 0).ToArray(), out pNameList, out pTextList);
		}

		/// <summary>One value per name asked, empty where the file has none.</summary>
		public void GetSystemPropertiesByName(string FilePath, bool LogFlg, string[] pNameList, out object pTextList)
		{
			string[] texts = ReadSystemProperties(FilePath, pNameList ?? new string[0]);
			object names;
			Answer(new string[0], texts, out names, out pTextList);
		}

		public void GetCustomProperties(string FilePath, bool LogFlg, out object pNameList, out object pTextList)
		{
			Answer(new string[0], new string[0], out pNameList, out pTextList);
		}

		/// <summary>The text lines, each with an empty name.</summary>
		public void GetTexts(string FilePath, bool LogFlg, out object pNameList, out object pTextList)
		{
			string[] texts = ReadLines(FilePath);
			Answer(texts.Select(text => string.Empty).ToArray(), texts, out pNameList, out pTextList);
		}

		/// <summary>The system properties followed by the text lines with empty names.</summary>
		public void GetIndexDatas(string FilePath, bool LogFlg, out object pNameList, out object pTextList)
		{
			object names;
			object texts;
			GetSystemProperties(FilePath, LogFlg, out names, out texts);
			string[] lines = ReadLines(FilePath);
			Answer(((string[])names).Concat(lines.Select(line => string.Empty)).ToArray(),
				((string[])texts).Concat(lines).ToArray(), out pNameList, out pTextList);
		}

		/// <summary>Values as strings: sizes as integers, dates as local time "yyyy/MM/dd HH:mm:ss".</summary>
		private string[] ReadSystemProperties(string filepath, string[] properties)
		{
			var values = utility.GetSystemPropertiesByName(filepath, properties.Where(name => !string.IsNullOrEmpty(name)));
			return properties.Select(name =>
			{
				object value;
				if (string.IsNullOrEmpty(name) || !values.TryGetValue(name, out value)) return string.Empty;
				if (value is DateTime) return ((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}).ToArray();
		}

		/// <summary>
		/// The lines of a file read as text: UTF-8 unless a byte order mark says otherwise. A file
		/// holding NUL characters is binary and, like a missing file or a folder, has no lines.
		/// </summary>
		private static string[] ReadLines(string filepath)
		{
			if (!File.Exists(filepath)) return new string[0];
			var lines = new List<string>();
			using (var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			using (var reader = new StreamReader(stream, Encoding.UTF8, true))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.IndexOf('\0') >= 0) return new string[0];
					lines.Add(line);
				}
			}
			return lines.ToArray();
		}

		private void Answer(string[] names, string[] texts, out object pNameList, out object pTextList)
		{
			answerSize = (ulong)names.Concat(texts).Sum(text => (long)text.Length * sizeof(char));
			pNameList = names;
			pTextList = texts;
		}
	}
}
