/*
 * Reads document text and property values through one cached COM object created by ProgID, with
 * each native call serialized under lockObj. GetTLNative reuses the object while its reported
 * memory use is below Const.MaxTLNativeMemoryUsage. Otherwise, or if that check throws, it
 * releases the object, kills any TLNative process and creates another. Windows Error Reporting is
 * switched off around each native call. The returned parallel name and text arrays become
 * StringPair entries, with empty texts skipped and unnamed entries named "System.Search.Contents".
 */
namespace ObmeLix.Wrapper
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.InteropServices;
	using ObmeLix.Common;
	using TLLibNative;

	public static class Property
	{
		private static object lockObj = new object();

		private static TLNativeLib.ITLNative tlNative = null;

		/// <summary>
		/// Holding a finalizable instance in a static field ties the COM release to the runtime
		/// finalizing that object.
		/// </summary>
		private static readonly Property.Destructor destructor = new Property.Destructor();

		private sealed class Destructor
		{
			~Destructor()
			{
				if (Property.tlNative != null)
				{
					try
					{
						try
						{
							// Release errors are swallowed, and the field is cleared either way.
							Marshal.ReleaseComObject(Property.tlNative);
						}
						catch
						{
						}
					}
					finally
					{
						Property.tlNative = null;
					}
				}
			}
		}

		private static TLNativeLib.ITLNative GetTLNative()
		{
			// Callers already hold lockObj, and Monitor locks are re-entrant, so taking it again
			// here does not block.
			lock (lockObj)
			{
				try
				{
					if (tlNative != null)
					{
						ulong memoryUsage = 0uL;
						tlNative.GetMemoryUsage(out memoryUsage);
						if (memoryUsage < Const.MaxTLNativeMemoryUsage)
						{
							return tlNative;
						}
					}
					CreateTLNative();
				}
				catch
				{
					CreateTLNative();
				}
				// Can be null when creation failed; callers then skip the native call through ?.
				// and produce an empty result.
				return tlNative;
			}
		}

		private static void CreateTLNative()
		{
			try
			{
				if (tlNative != null)
				{
					// Releases the cached object first, then calls Utility.WaitEvents with a check
					// on whether a TLNative process is still running.
					Marshal.ReleaseComObject(tlNative);
					ObmeLix.Common.Utility.WaitEvents(() => Process.GetProcessesByName("TLNative").Length != 0, 10);
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				tlNative = null;
			}
			try
			{
				// A TLNative process still running at this point is killed by image name before
				// the new object is created.
				if (Process.GetProcessesByName("TLNative").Length != 0)
				{
					ObmeLix.Common.Utility.KillApplication("TLNative.exe");
				}
				// A failed creation, or an object that lacks the interface so the as cast gives
				// null, leaves tlNative null.
				tlNative = Microsoft.VisualBasic.Interaction.CreateObject("ZallevelObmeLix.TLNative") as TLNativeLib.ITLNative;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				tlNative = null;
			}
		}

		/// <summary>
		/// プロパティを取得を行う
		/// </summary>
		public static IEnumerable<StringPair> GetSystemProperties(string filepath, bool logflg = false)
		{
			// This is a lazy iterator, so nothing runs, including the native call, until the first
			// MoveNext. The lock is held only for the native call, not while the caller
			// enumerates.
			object objnames = null;
			object objtexts = null;
			try
			{
				lock (lockObj)
				{
					try
					{
						ObmeLix.Common.Utility.EnableWindowsErrorReporting(false);
						ObmeLix.Wrapper.Property.GetTLNative()?.GetSystemProperties(filepath, logflg, out objnames, out objtexts);
					}
					finally
					{
						// Restored in finally so that a throwing native call does not leave
						// reporting off.
						ObmeLix.Common.Utility.EnableWindowsErrorReporting(true);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				// Errors end the sequence empty instead of reaching the caller.
				yield break;
			}
			string[] names = objnames as string[];
			string[] texts = objtexts as string[];
			if (names == null || texts == null)
			{
				yield break;
			}
			// Arrays of different lengths yield nothing at all rather than a partial pairing.
			if (names.Length != texts.Length)
			{
				yield break;
			}
			for (int i = 0; i < names.Length && i < texts.Length; i++)
			{
				StringPair pair = new StringPair(names[i], texts[i]);
				// Entries with empty text are dropped. For example, names ["", "Title"] with texts
				// ["body", ""] yield one pair, System.Search.Contents = "body".
				if (string.IsNullOrEmpty(pair.Value))
				{
					continue;
				}
				if (string.IsNullOrEmpty(pair.Key))
				{
					pair.Key = "System.Search.Contents";
				}
				yield return pair;
			}
		}

		/// <summary>
		/// プロパティを取得を行う
		/// </summary>
		public static ConcurrentDictionary<string, object> GetSystemPropertiesByName(string filepath, IEnumerable<string> properties)
		{
			// properties is enumerated once here, outside the try, so an exception from it reaches
			// the caller.
			string[] names = properties.ToArray();
			object objvalues = null;
			// Every failure path returns this dictionary empty, never null.
			ConcurrentDictionary<string, object> result = new ConcurrentDictionary<string, object>();
			try
			{
				lock (lockObj)
				{
					try
					{
						ObmeLix.Common.Utility.EnableWindowsErrorReporting(false);
						ObmeLix.Wrapper.Property.GetTLNative()?.GetSystemPropertiesByName(filepath, false, names, out objvalues);
					}
					finally
					{
						ObmeLix.Common.Utility.EnableWindowsErrorReporting(true);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				return result;
			}
			string[] values = objvalues as string[];
			if (values == null)
			{
				return result;
			}
			if (names.Length != values.Length)
			{
				return result;
			}
			for (int i = 0; i < names.Length && i < values.Length; i++)
			{
				if (string.IsNullOrEmpty(names[i]))
				{
					continue;
				}
				if (string.IsNullOrEmpty(values[i]))
				{
					continue;
				}
				// A repeated name keeps the value of its last occurrence.
				result[names[i]] = values[i];
			}
			return result;
		}

		/// <summary>
		/// ドキュメントのテキストを取得を行う
		/// </summary>
		public static IEnumerable<StringPair> GetTexts(string filepath, bool logflg = false)
		{
			// Has the same lazy shape as GetSystemProperties; this is the text that
			// TLLibCompare.Compare diffs.
			object objnames = null;
			object objtexts = null;
			try
			{
				lock (lockObj)
				{
					try
					{
						ObmeLix.Common.Utility.EnableWindowsErrorReporting(false);
						ObmeLix.Wrapper.Property.GetTLNative()?.GetTexts(filepath, logflg, out objnames, out objtexts);
					}
					finally
					{
						ObmeLix.Common.Utility.EnableWindowsErrorReporting(true);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				yield break;
			}
			string[] names = objnames as string[];
			string[] texts = objtexts as string[];
			if (names == null || texts == null)
			{
				yield break;
			}
			if (names.Length != texts.Length)
			{
				yield break;
			}
			for (int i = 0; i < names.Length && i < texts.Length; i++)
			{
				StringPair pair = new StringPair(names[i], texts[i]);
				if (string.IsNullOrEmpty(pair.Value))
				{
					continue;
				}
				if (string.IsNullOrEmpty(pair.Key))
				{
					pair.Key = "System.Search.Contents";
				}
				yield return pair;
			}
		}

		public static IEnumerable<StringPair> GetIndexDatas(string filepath, bool logflg = false)
		{
			// Has the same lazy shape and filtering as GetTexts, over the native GetIndexDatas
			// call.
			object objnames = null;
			object objtexts = null;
			try
			{
				lock (lockObj)
				{
					try
					{
						ObmeLix.Common.Utility.EnableWindowsErrorReporting(false);
						ObmeLix.Wrapper.Property.GetTLNative()?.GetIndexDatas(filepath, logflg, out objnames, out objtexts);
					}
					finally
					{
						ObmeLix.Common.Utility.EnableWindowsErrorReporting(true);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				yield break;
			}
			string[] names = objnames as string[];
			string[] texts = objtexts as string[];
			if (names == null || texts == null)
			{
				yield break;
			}
			if (names.Length != texts.Length)
			{
				yield break;
			}
			for (int i = 0; i < names.Length && i < texts.Length; i++)
			{
				StringPair pair = new StringPair(names[i], texts[i]);
				if (string.IsNullOrEmpty(pair.Value))
				{
					continue;
				}
				if (string.IsNullOrEmpty(pair.Key))
				{
					pair.Key = "System.Search.Contents";
				}
				yield return pair;
			}
		}
	}
}
