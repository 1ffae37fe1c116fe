using System.ComponentModel;
using ObmeLix.License;
using Xunit;

namespace ObmeLix.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void DialogsAreRefusedWithoutALicence()
        {
            // As TLLibMutex gates its dialogs, and as LorvaTo gates its own for any product.
            Assert.Throws<LicenseException>(() => TLLicense.Check(new[] { ProductType.eMutex }));
            Assert.Throws<LicenseException>(() => TLLicense.Check(new[] { ProductType.eNone }));
        }
    }
}
