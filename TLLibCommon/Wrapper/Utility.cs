/*
 * Forwards calls to one shared TLLibNative.Utility instance created when the type initializes.
 * Each wrapper logs an exception, stores its message in Error.Message and returns a fallback:
 * PDSIF_DEFAULT, false or null. LoadSWPropDesc and SaveSWPropDesc convert between StringPair and
 * KeyValuePair. GetSystemPropertiesByName retries once under a lock after a failed unlocked
 * attempt.
 */
namespace ObmeLix.Wrapper
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using ObmeLix.Common;
	using TLLibNative;

	public static class Utility
	{
		private static TLLibNative.Utility Instance = new TLLibNative.Utility();

		/// <summary>
		/// The native result is cast to PROPDESC_SEARCHINFO_FLAGS without a range check.
		/// </summary>
		public static PROPDESC_SEARCHINFO_FLAGS GetColumnIndexType(IPropertyDescription iPropertyDescription)
		{
			try
			{
				return (PROPDESC_SEARCHINFO_FLAGS)ObmeLix.Wrapper.Utility.Instance.GetColumnIndexType(iPropertyDescription);
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return PROPDESC_SEARCHINFO_FLAGS.PDSIF_DEFAULT;
			}
		}

		public static void Load()
		{
			try
			{
				ObmeLix.Wrapper.Utility.Instance.Load();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
		}

		public static bool IsEnableSearch()
		{
			try
			{
				return ObmeLix.Wrapper.Utility.Instance.IsEnableSearch();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		public static bool IsSearchAutoHide()
		{
			try
			{
				return ObmeLix.Wrapper.Utility.Instance.IsSearchAutoHide();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// propitems is replaced only on success. A missing file or a null native result returns
		/// false, leaving the caller's array untouched and Error.Message unchanged.
		/// </summary>
		public static bool LoadSWPropDesc(string filepath, ref StringPair[] propitems)
		{
			try
			{
				if (!PathIO.ExistsFile(filepath))
				{
					return false;
				}
				IEnumerable<KeyValuePair<string, string>> propdescs = ObmeLix.Wrapper.Utility.Instance.LoadSWPropDesc(filepath);
				if (propdescs == null)
				{
					return false;
				}
				// ToArray enumerates the native result here, so errors during enumeration are
				// caught by this method.
				propitems = propdescs.Select((KeyValuePair<string, string> pair) => new StringPair(pair.Key, pair.Value)).ToArray<StringPair>();
				return true;
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
			return false;
		}

		public static bool SaveSWPropDesc(string filepath, StringPair[] propitems)
		{
			try
			{
				// The Select projection is lazy and is enumerated by the native call, still inside
				// this try; a null propitems throws at once and the method returns false.
				return ObmeLix.Wrapper.Utility.Instance.SaveSWPropDesc(filepath, "Zallevel.SearchManager.SolidWorks", propitems.Select((StringPair pair) => new KeyValuePair<string, string>(pair.Key, pair.Value)));
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
			return false;
		}

		public static ConcurrentDictionary<string, object> GetSystemPropertiesByName(string filepath, IEnumerable<string> properties)
		{
			try
			{
				// The first attempt takes no lock, and any exception triggers one retry while
				// locked on Instance.
				return ObmeLix.Wrapper.Utility.Instance.GetSystemPropertiesByName(filepath, properties);
			}
			catch
			{
				try
				{
					// Only retries take this lock, so a retry is serialized with other retries but
					// not with first attempts; it is a different lock from Property's lockObj.
					lock (ObmeLix.Wrapper.Utility.Instance)
					{
						return ObmeLix.Wrapper.Utility.Instance.GetSystemPropertiesByName(filepath, properties);
					}
				}
				catch (Exception ex)
				{
					Log.WriteLine(ex.ToString());
					Error.Message = ex.Message;
				}
			}
			// Reached only when the retry has also failed.
			return null;
		}
	}
}
