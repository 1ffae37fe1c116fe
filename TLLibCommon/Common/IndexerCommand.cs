/*
 * Turns an IndexerCommand value into its slash-prefixed command-line switch text. Seven values
 * each map to one switch, and every other value yields an empty string, including integers cast to
 * the enum that match no case.
 */
namespace ObmeLix.Common
{
    /// <summary>
    /// Indexerコマンド
    /// </summary>
    public static class IndexerCommandEx
    {
        /// <summary>
        /// Indexerコマンド
        /// </summary>
        public static string Text(this IndexerCommand cmd)
        {
            switch (cmd)
            {
                case IndexerCommand.eStartHistory:
                    return "/StartHistory";
                case IndexerCommand.eStopHistory:
                    return "/StopHistory";
                case IndexerCommand.eStartSearch:
                    return "/StartSearch";
                case IndexerCommand.eStopSearch:
                    return "/StopSearch";
                case IndexerCommand.eAddIndex:
                    return "/AddIndex";
                case IndexerCommand.eRemoveIndex:
                    return "/RemoveIndex";
                case IndexerCommand.eTest:
                    return "/Test";
                default:
                    // An empty string stands for an unmatched value, so callers can test for it
                    // before building a command line.
                    return string.Empty;
            }
        }
    }
}
