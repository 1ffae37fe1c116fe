// Stand-in for the SOLIDWORKS Document Manager interop (SwDocumentMgr): the types the embedded
// interop copies in ObmeLix/SwDocumentMgr refer to but do not declare, with only the members the
// callers use. They are plain interfaces, implemented by the managed classes beside this file.
namespace SwDocumentMgr
{
    public enum SwDmDocumentType
    {
        swDmDocumentUnknown = 0,
        swDmDocumentPart = 1,
        swDmDocumentAssembly = 2,
        swDmDocumentDrawing = 3,
    }

    public enum SwDmDocumentOpenError
    {
        swDmDocumentOpenErrorNone = 0,
        swDmDocumentOpenErrorFail = 1,
        swDmDocumentOpenErrorNonSW = 2,
        swDmDocumentOpenErrorFileNotFound = 3,
    }

    public enum SwDmDocumentSaveError
    {
        swDmDocumentSaveErrorNone = 0,
        swDmDocumentSaveErrorFail = 1,
        swDmDocumentSaveErrorReadOnly = 2,
    }

    public enum SwDmReferenceStatus
    {
        swDmReferenceStatusUnknown = 0,
        swDmReferenceStatusOK = 1,
        swDmReferenceStatusBroken = 2,
    }

    public interface ISwDMClassFactory
    {
        /// <summary>
        /// Returns null when no application can be made for the key.
        /// </summary>
        ISwDMApplication GetApplication(string LicenseKey);
    }

    public interface SwDMClassFactory : ISwDMClassFactory
    {
    }

    public interface ISwDMApplication
    {
    }

    public interface SwDMApplication4 : ISwDMApplication
    {
        /// <summary>
        /// A new option object with no search paths.
        /// </summary>
        SwDMSearchOption GetSearchOptionObject();

        /// <summary>
        /// Returns null and sets result when the document cannot be opened.
        /// </summary>
        ISwDMDocument GetDocument(string FullPathName, SwDmDocumentType docType, bool allowReadOnly, out SwDmDocumentOpenError result);
    }

    public interface ISwDMSearchOption
    {
        void AddSearchPath(string Path);
    }

    public interface SwDMSearchOption : ISwDMSearchOption
    {
    }

    public interface ISwDMDocument12
    {
    }
}
