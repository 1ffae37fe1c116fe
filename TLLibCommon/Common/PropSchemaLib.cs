/*
 * Declares the enums for a property value's format and for the kind of an enum-type entry; the
 * PROPERTYKEY alias points at the struct of the same name in this namespace.
 */
using System.Windows;
using System.Xml.Serialization;

using Microsoft.Win32;

using PROPERTYKEY = ObmeLix.Common.PROPERTYKEY;

namespace ObmeLix.Common {
    /// <summary>
    /// 프로퍼티 값 형식
    /// </summary>
    public enum PropertyItemFormat {
        eText = 0,
        eCalender = 1,
        eWordMatch = 2,
        eNumValue = 3,
        eBoolean = 4
    }

    public enum PropertyEnumType {
        eNone = 0,
        eDefalutType = 1,
        eRangeType = 2,
        eDateType = 3
    }
}
