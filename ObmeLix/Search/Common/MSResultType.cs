/*
 * Result kind of a search condition; the normal kind is the only one.
 */
namespace ObmeLix.Search.Common
{
    public enum MSResultType
    {
        eNormal
    }
}
