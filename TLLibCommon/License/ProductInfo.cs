/*
 * Declares the license kinds, license states and product types.
 */
namespace ObmeLix.License {
    public enum eLicenseType {
        eNone = 0,
        eTrial = 1,
        eLicFile = 2,   // 파일기반
        eActivated = 3,
        eCSW = 4
    }

    public enum eLicenseStatus {
        eNone = 0,
        eDead = 1,
        eAlive = 2,       // Alive
        eCrack = 3        // Crack
    }

    /// <summary>
    /// 제품 리스트
    /// </summary>
    public enum ProductType {
        /// <summary>
        /// Members are numbered 0, 1 and 2 in order, so the default ProductType is eSearch, not
        /// eNone.
        /// </summary>
        eSearch,
        eMutex,
        eNone
    }
}
