/*
 * Holds enums that name mutex commands, the choices offered in skip, check-in and overwrite
 * prompts, the groups of items an operation covers, and item status.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using System.Threading;
using System.IO.Compression;

namespace ObmeLix.Common {
    #region Mutex
    [Flags]
    public enum FilterFlags {
        IFILTER_FLAGS_OLE_PROPERTIES = 1
    }

    public enum MutexCmdType {
        eNone = 0,
        eDownload = 1,
        eCheckout = 2,
        eCheckin = 3,
        eCancelCheckout = 4,
        eForceCancelCheckout = 5,
        eDelete = 6,
        eRestore = 7,
        eErasure = 8,
        eReadonly = 9,
    }

    /// <summary>
    /// 뮤택스 스킵 타입
    /// </summary>
    public enum MutexSkipType {
        /// <summary>
        /// Values are separate powers of two, so several fit in one int; for example eSkip | eAll
        /// gives 10, and each choice is tested as its own bit.
        /// </summary>
        eCancel = 1,
        eSkip = 2,
        eAbort = 4,
        eAll = 8
    }
    /// <summary>
    /// 체크인 타입
    /// </summary>
    public enum CheckinType {
        eCancel = 1,
        eCurrent = 2,
        eOverwrite = 4,
    }

    /// <summary>
    /// 덮어쓰기 타입
    /// </summary>
    public enum OverwriteType {
        eCancel = 1,
        eOverwrite = 2,
        eSkip = 4,
        eAll = 8
    }    

    /// <summary>
    /// 뮤택스 작업 그룹 타입
    /// </summary>
    public enum MutexItemGroupType {
        eSelectedItem,
        eRefItem,
        eLinkedItem
    }

    /// <summary>
    /// eNone is 0 and the rest are single bits, so a status of 5 means eCheckout together with
    /// eDirectory.
    /// </summary>
    public enum MutexStatus {
        eNone = 0,
        eCheckout = 1,
        eReadonly = 2,
        eDirectory = 4
    }
    #endregion
}
