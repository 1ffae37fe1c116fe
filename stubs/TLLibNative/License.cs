// Stand-in for the licence part of the product's native TLLibNative.dll. There is no licence key
// or device here: every licence query refuses and the serial number is empty.
namespace TLLibNative
{
	public class License
	{
		public bool HasSMLicense()
		{
			return false;
		}

		public bool HasCSLicense()
		{
			return false;
		}

		public bool HasCSWLicense()
		{
			return false;
		}

		public string GetSerialNumber()
		{
			return string.Empty;
		}
	}
}
