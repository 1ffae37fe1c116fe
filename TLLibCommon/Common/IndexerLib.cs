/*
 * Declares indexer commands and states, chunk and stream constants, and three COM interfaces for
 * native property and text extraction, a search component and a server. Each interface method
 * hands back its results through out parameters and carries a fixed DispId, so callers and the COM
 * servers must agree on those numbers. Values typed object arrive as whatever VARIANT the server
 * fills in, and the caller has to cast them.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Serialization;

namespace ObmeLix.Common {
    public enum IndexerCommand {
        eNone = 0,
        /// <summary>
        /// Members after this one take the next values implicitly: eStopHistory is 0x81,
        /// eStartSearch 0x82, and so on up to eTest at 0x86, so inserting a member shifts every
        /// later command code.
        /// </summary>
        eStartHistory = 0x80,
        eStopHistory,
        eStartSearch,
        eStopSearch,
        eAddIndex,
        eRemoveIndex,
        eTest,
    }

    public enum IndexStatus {
        eStop = 0,
        eBuild = 1,
        eClear = 2,
        eOptimize = 3,
        eComplete = 4
    }

    /// <summary>
    /// Values 0 to 4 follow the IFilter CHUNK_BREAKTYPE order: no break, end of word, sentence,
    /// paragraph and chapter.
    /// </summary>
    public enum ChunkBreaktype {
        CHUNK_NO_BREAK = 0,
        CHUNK_EOW = 1,
        CHUNK_EOS = 2,
        CHUNK_EOP = 3,
        CHUNK_EOC = 4
    }

    /// <summary>
    /// These are the IFilter CHUNKSTATE bits 1, 2 and 4, one bit each.
    /// </summary>
    public enum ChunkState {
        CHUNK_TEXT = 1,
        CHUNK_VALUE = 2,
        CHUNK_FILTER_OWNED_VALUE = 4
    }

    public enum StreamMode {
        /// <summary>
        /// Values match the STGM access codes for read, write and read-write.
        /// </summary>
        STGM_READ = 0,
        STGM_WRITE = 1,
        STGM_READWRITE = 2
    }
}

namespace TLNativeLib {
    /// <summary>
    /// The Guid attribute gives the interface ID the runtime asks the COM object for when this
    /// interface is used.
    /// </summary>
    [GuidAttribute("AB6DDFC7-180A-4349-9F19-98447AA12FE7")]
    [TypeLibType(0x10C0)]
    public interface ITLNative {
        [DispId(1)]
        void GetMemoryUsage(out ulong pMemoryUsage);

        [DispId(2)]
        void GetSystemProperties(string FilePath, bool LogFlg, out object pNameList, out object pTextList);

        [DispId(3)]
        void GetSystemPropertiesByName(string FilePath, bool LogFlg, string[] pNameList, out object pTextList);

        [DispId(4)]
        void GetCustomProperties(string FilePath, bool LogFlg, out object pNameList, out object pTextList);


        [DispId(5)]
        void GetTexts(string FilePath, bool LogFlg, out object pNameList, out object pTextList);

        [DispId(6)]
        void GetIndexDatas(string FilePath, bool LogFlg, out object pNameList, out object pTextList);
    }
}

namespace TLSWSearchLib {
    [GuidAttribute("8BF49F11-32E9-4587-BA10-52EABF2D5101")]
    [TypeLibType(0x10C0)]
    public interface ITLSWSearch {
        /// <summary>
        /// FolderPath is marshaled as a SAFEARRAY of BSTR, so a managed string array passes as one
        /// COM array; the results come back in filedirs, with a boolean outcome in pRetVal.
        /// </summary>
        [DispId(22)]
        void Search([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] string[] FolderPath, string KeyWord,
                    string canonicalname, string columProperyname, bool isAcending, 
                    out object filedirs, out bool pRetVal);

        /// <returns>VT_BOOL</returns>
        [DispId(23)]
        void Connected(out bool rRetVal);
    }
}

namespace TLServerLib {
    [GuidAttribute("075C2EED-8934-490B-A4CD-BBA8B69D608C")]
    [TypeLibType(0x10C0)]
    public interface ITLServer {

        /// <summary>
        /// DispIds here are not contiguous (1, then 10 to 17, then 19 to 21); each number has to
        /// match the one the server exposes, whatever the gaps.
        /// </summary>
        [DispId(1)]
        void ExistIndex(string FilePath, out bool pRetVal);

        [DispId(10)]
        void IsCheckout(string FilePath, bool CurrentUser, out bool pRetVal);

        [DispId(11)]
        void GetRootFolders(out object pNames, out object pServers, out object pLocals, out bool pRetVal);

        [DispId(12)]
        void ServerToLocal(string ServerPath, out string pLocalPath);

        [DispId(13)]
        void LocalToServer(string LocalPath, out string pServerPath);

        [DispId(14)]
        void GetStatusType(string FilePath, out long type, out bool pRetVal);

        [DispId(15)]
        void GetSubFiles(string FileFolderPathPath, out object pSubItems);

        [DispId(16)]
        void GetSubFolders(string FolderPath, out object pSubItems);

        [DispId(17)]
        void Connected(out bool rRetVal);

        [DispId(19)]
        void GetKeyDates([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] string[] filepath, out object key, out object locals, out object modified, out object size, out object usersnames);

        [DispId(20)]
        void GetSubFoldersEx(string FileFolderPathPath, out object pSubItems, out object pTypes);

        [DispId(21)]
        void IsUsedFTP(string Path, out bool pRetVal);
    }

}
