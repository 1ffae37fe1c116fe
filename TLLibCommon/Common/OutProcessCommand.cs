/*
 * Defines the out-of-process command values and maps each one to a lowercase slash-prefixed
 * switch. Numbering starts at 1, so default(OutProcessCommand), which is 0, names no member and
 * Text returns an empty string for it.
 */
namespace ObmeLix.Common
{
    /// <summary>
    /// SearchManagerとプロセスが通信する時のプロパティID
    /// </summary>
    public enum OutProcessCommand
    {
        /// <summary> OSMessageの開始 </summary>
        eCompareOutProcess = 1,

        /// <summary> Messageの開始 </summary>
        eMessageOutProcess,

        /// <summary> OSToastの開始 </summary>
        eToastOutProcess,

    }

    /// <summary>
    /// 土台プロセスコマンド
    /// </summary>
    public static class OutProcessCommandEx
    {
        /// <summary>
        /// 土台プロセスコマンド
        /// </summary>
        public static string Text(this OutProcessCommand cmd)
        {
            switch (cmd)
            {
                case OutProcessCommand.eCompareOutProcess:
                    return "/compare";
                case OutProcessCommand.eMessageOutProcess:
                    return "/message";
                case OutProcessCommand.eToastOutProcess:
                    return "/toast";
                default:
                    // Reached for 0 and for any other integer cast to the enum that matches no
                    // case; the result is an empty string.
                    return string.Empty;
            }
        }
    }
}
