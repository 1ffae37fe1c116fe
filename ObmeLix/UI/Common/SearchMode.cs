/*
 * Whether searching runs at once (Instant, value 0, the default) or delayed.
 */
namespace ObmeLix.UI.Common
{
    public enum SearchMode
    {
        Instant = 0,
        Delayed
    }
}
