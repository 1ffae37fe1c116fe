/*
 * Keeps one process-wide error message in a static field. Code records a failure by assigning
 * Message or Exception, and callers then test HasError. The text is read with GetMessageText or
 * shown through Message.ShowError by Show. Reading by default and showing both clear it, so each
 * recorded error is reported once.
 */
using System;
using System.Windows;

namespace ObmeLix.Common
{
    /// <summary>
    /// エラー処理クラス
    /// </summary>
    public class Error
    {
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        static private string message = string.Empty;

        /// <summary>
        /// 初期化
        /// </summary>
        public static void Init()
        {
            message = string.Empty;
        }

        /// <summary>
        /// エラーがあるか 
        /// </summary>
        public static Boolean HasError
        {
            get
            {
                // Null and empty both count as no error, so assigning either through Message
                // clears the current error.
                return (!string.IsNullOrEmpty(message));
            }
        }

        /// <summary>
        /// 文字列でエラーを表示する場合
        /// </summary>
        public static String Message
        {
            set
            {
                message = value;
            }
        }

        /// <summary>
        /// 例外でエラーを表示する場合
        /// </summary>
        public static Exception Exception
        {
            set
            {
                // Only the exception's Message text is kept, not its type or stack trace;
                // assigning null throws NullReferenceException here.
                message = value.Message;
            }
        }

        /// <summary>
        /// Error処理を表示
        /// </summary>
        /// <param name="afterclear"></param>
        /// <returns></returns>
        public static string GetMessageText(Boolean afterclear = true)
        {
            string msg = Error.message;
            // Passing false lets a caller peek at the text and leave the error pending.
            if (afterclear)
            {
                Error.message = string.Empty;
            }
            return msg;
        }

        /// <summary>
        /// エラーの表示
        /// </summary>
        public static void Show(DependencyObject uictrl = null, String prefixmsg = null, String suffixmsg = null)
        {
            // With no recorded error, nothing is shown and nothing is cleared.
            if (HasError)
            {
                string msg = string.Empty;
                if (!string.IsNullOrEmpty(prefixmsg))
                {
                    // Example: prefix "Save failed", message "Access denied" and no suffix give
                    // "Save failed", a newline, then "Access denied".
                    msg += prefixmsg + Environment.NewLine;
                }
                msg += Error.message;
                if (!string.IsNullOrEmpty(suffixmsg))
                {
                    msg += Environment.NewLine + suffixmsg;
                }

                ObmeLix.Common.Message.ShowError(uictrl, msg);
                // Cleared only after ShowError returns, so if that call throws, the message stays
                // set.
                Error.message = string.Empty;
            }
        }
    }
}
