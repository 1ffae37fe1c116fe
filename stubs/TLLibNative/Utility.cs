// Stand-in for the product's native wrapper TLLibNative.dll (not in the code base). It does the
// work its callers in TLLibCommon/Wrapper/Utility.cs describe on plain files: the SOLIDWORKS user-defined
// property schema as a propdesc XML file, and a file's file-system properties by canonical name.
// Under Mono the Windows Property System is the stand-in stubs/propsys, whose catalogue lists only
// column properties.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TLLibNative
{
	public class Utility
	{
		private static readonly XNamespace Ns = "http://schemas.microsoft.com/windows/2006/propertydescription";

		/// <summary>PROPDESC_SEARCHINFO_FLAGS of a property description: PDSIF_ISCOLUMN (2), since the
		/// property-system stand-in (stubs/propsys) lists only column properties.</summary>
		public int GetColumnIndexType(object iPropertyDescription)
		{
			return 2;
		}

		public void Load()
		{
		}

		public bool IsEnableSearch()
		{
			return false;
		}

		public bool IsSearchAutoHide()
		{
			return false;
		}

		/// <summary>Reads (canonical name, display name) pairs from a propdesc file.</summary>
		public IEnumerable<KeyValuePair<string, string>> LoadSWPropDesc(string filepath)
		{
			XDocument doc = XDocument.Load(filepath);
			return doc.Descendants(Ns + "propertyDescription")
				.Select(e => new KeyValuePair<string, string>(
					(string)e.Attribute("name") ?? string.Empty,
					(string)e.Element(Ns + "displayInfo")?.Attribute("displayName") ?? string.Empty))
				.ToList();
		}

		/// <summary>Writes the pairs as a propdesc schema whose list is published under name.</summary>
		public bool SaveSWPropDesc(string filepath, string name, IEnumerable<KeyValuePair<string, string>> items)
		{
			int propid = 2;
			XElement list = new XElement(Ns + "propertyDescriptionList",
				new XAttribute("publisher", name), new XAttribute("product", name),
				items.Select(pair => new XElement(Ns + "propertyDescription",
					new XAttribute("name", pair.Key),
					new XAttribute("formatID", "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}"),
					new XAttribute("propID", propid++),
					new XElement(Ns + "typeInfo", new XAttribute("type", "String")),
					new XElement(Ns + "displayInfo", new XAttribute("displayName", pair.Value)))));
			string folder = Path.GetDirectoryName(filepath);
			if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
			new XDocument(new XElement(Ns + "schema", new XAttribute("schemaVersion", "1.0"), list)).Save(filepath);
			return true;
		}

		/// <summary>The file-system properties of a file or folder, for the names asked.</summary>
		public ConcurrentDictionary<string, object> GetSystemPropertiesByName(string filepath, IEnumerable<string> properties)
		{
			var result = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			FileSystemInfo info = Directory.Exists(filepath) ? (FileSystemInfo)new DirectoryInfo(filepath) : new FileInfo(filepath);
			if (!info.Exists) return result;
			foreach (string name in properties)
			{
				object value = null;
				switch (name)
				{
					case "System.FileName":
					case "System.ItemNameDisplay": value = info.Name; break;
					case "System.ItemPathDisplay":
					case "System.ItemUrl": value = info.FullName; break;
					case "System.ItemFolderPathDisplay": value = Path.GetDirectoryName(info.FullName); break;
					case "System.ItemTypeText": value = info.Extension; break;
					case "System.DateModified": value = info.LastWriteTime; break;
					case "System.DateCreated": value = info.CreationTime; break;
					case "System.Size": if (info is FileInfo) value = ((FileInfo)info).Length; break;
				}
				if (value != null) result[name] = value;
			}
			return result;
		}
	}
}
