/*
 * Kind of value a custom property holds, reported by GetCustomProperty; SWDocumentManager stores
 * its name, such as swDmCustomInfoText, as the property's type string.
 */
using System;
using System.Runtime.InteropServices;
namespace SwDocumentMgr
{
    [TypeIdentifier("4f55c30f-4cfd-49e9-a1a2-00c161ef4395", "SwDocumentMgr.SwDmCustomInfoType")]
    [Guid("453E6E97-6541-404F-95A1-9DD3E30B3296")]
    public enum SwDmCustomInfoType
    {
        swDmCustomInfoUnknown = 0,
        swDmCustomInfoText = 30,
        swDmCustomInfoDate = 64,
        swDmCustomInfoNumber = 3,
        swDmCustomInfoYesOrNo = 11,
        swDmCustomInfoEquation = 105,
    }
}
