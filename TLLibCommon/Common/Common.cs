/*
 * Declares plain enums for database settings and kinds, diff results, view modes, double-click
 * actions, date ranges, include/exclude rules, overlay icons, path kinds, save states and search
 * conditions.
 */
using System;
using System.ServiceProcess;
using System.Windows;
using System.Xml.Serialization;
using Microsoft.Win32;
using Forms = System.Windows.Forms;

namespace ObmeLix.Common {
    public enum DatabaseSetting {
        eHistoryMaxCount = 1,
        eCheckinReadonly = 2
    }

    public enum DatabaseType {
        eSQLite = 0,
        eSQLServer = 1
    }

    public enum DiffStatus {
        eEqual = 0,
        eAdd = 1,
        eDelete = 2
    }

    public enum DisplayMode {
        eContent = 0,
        eExtraLarge = 1,
        eLarge = 2,
        eMedium = 3,
        eSmall = 4,
        eDetail = 5
    }

    public enum DoubleClickAction {
        eDownLoad = 0,
        eCheckout = 1
    }

    public enum ExtAppType {
        eStandard = 0,
        eUser = 1
    }

    [Serializable]
    public enum EnumDateItem {
        /// <summary>
        /// XmlSerializer writes and reads these members by their XmlEnum text rather than the
        /// member name, so stored XML holds Today, Yestaday and so on; changing a text stops XML
        /// that uses the old text from being read.
        /// </summary>
        [XmlEnum("Today")]
        eToday = 0,
        [XmlEnum("Yestaday")]
        eYestaday = 1,
        [XmlEnum("Week")]
        eWeek = 2,
        [XmlEnum("LastWeek")]
        eLastWeek = 3,
        [XmlEnum("Month")]
        eMonth = 4,
        [XmlEnum("LastMonth")]
        eLastMonth = 5,
        [XmlEnum("Year")]
        eYear = 6,
        [XmlEnum("LastYear")]
        eLastYear = 7
    }

    public enum ManageType {
        eInclude = 0,
        eExclude = 1
    }

    public enum OverlayType {
        eNone = 0,
        eWarning = 1,
        ePlus = 2,
        eRefresh = 3,
        eSelfCheckout = 4,
        eOtherCheckout = 5,
        eReadonly = 6
    }

    public enum PathType {
        /// <summary>
        /// Numbering starts at 1, so a PathType field left at its default holds 0, which matches no
        /// member.
        /// </summary>
        eAbsolute = 1,
        eRelative = 2,
        ePattern = 3
    }

    public enum SaveType {
        eNone = 0,
        eAdd = 1,
        eEdit = 2,
        eDeleted = 3
    }

    public enum eCondition {
        eStart = 0,
        eAnd = 1,
        eOr = 2
    }
}
