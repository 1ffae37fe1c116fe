/*
 * Forwards license queries to one shared TLLibNative.License instance created when the type
 * initializes. Any exception is logged and its message stored in Error.Message, and false or an
 * empty string is returned. A false can therefore mean either no license or a failed call.
 */
namespace ObmeLix.Wrapper
{
	using System;
	using ObmeLix.Common;
	using TLLibNative;

	public static class License
	{
		/// <summary>
		/// If this constructor throws, every later use of the class fails with a
		/// TypeInitializationException.
		/// </summary>
		private static TLLibNative.License Instance = new TLLibNative.License();

		public static bool HasSMLicense()
		{
			try
			{
				return ObmeLix.Wrapper.License.Instance.HasSMLicense();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		public static bool HasCSLicense()
		{
			try
			{
				return ObmeLix.Wrapper.License.Instance.HasCSLicense();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		public static bool HasCSWLicense()
		{
			try
			{
				return ObmeLix.Wrapper.License.Instance.HasCSWLicense();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
				return false;
			}
		}

		public static string GetSerialNumber()
		{
			try
			{
				return ObmeLix.Wrapper.License.Instance.GetSerialNumber();
			}
			catch (Exception ex)
			{
				Log.WriteLine(ex.ToString());
				Error.Message = ex.Message;
			}
			return string.Empty;
		}
	}
}
