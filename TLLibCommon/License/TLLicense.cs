using System;
using System.ComponentModel;
using System.Windows;

namespace ObmeLix.License
{
    /// <summary>
    /// ダイアログを表示する前のライセンス確認
    /// </summary>
    public static class TLLicense
    {
        /// <summary>
        /// ライセンスを確認します。ライセンスのない製品があれば例外を投げ、ダイアログは表示されません。
        /// </summary>
        /// <param name="window">表示する前のダイアログ</param>
        /// <param name="products">確認する製品 (eNoneは製品を問わない)</param>
        public static void Startup(Window window, ProductType[] products)
        {
            Check(products);
        }

        /// <summary>
        /// ライセンスのない製品があれば LicenseException を投げます（Startup の本体。WPFの型を使わない）。
        /// </summary>
        public static void Check(ProductType[] products)
        {
            // Stops at the first unlicensed product. An empty array passes, and a null array
            // throws NullReferenceException.
            foreach (ProductType product in products)
            {
                if (!HasLicense(product))
                {
                    throw new LicenseException(typeof(TLLicense), null, String.Format("ライセンスがありません。{0}", product.Name()));
                }
            }
        }

        private static bool HasLicense(ProductType product)
        {
            if (product == ProductType.eNone)
            {
                // eNone passes when either product is licensed or a CSW licence exists.
                return HasLicense(ProductType.eSearch) || HasLicense(ProductType.eMutex) || Wrapper.License.HasCSWLicense();
            }
            // An SM licence covers every product; otherwise the per-product licence type decides.
            return Wrapper.License.HasSMLicense() || TelvaNo.License.Check(product) != eLicenseType.eNone;
        }
    }
}
