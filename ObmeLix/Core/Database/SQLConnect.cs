/*
 * Abstract base for database back ends. Subclasses supply the connection string, Open, escaping
 * rules and the arrays of SQL statements that create tables and indexes. This class holds one
 * DbConnection and opens it on demand when a command or transaction is requested. ExecuteCommand
 * runs caller code through CreateCommand inside a retry loop, logging each failure and copying its
 * message into Error.Message. Normalize folds text into one comparable form before it is stored or
 * searched.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using ObmeLix.Common;
using Microsoft.VisualBasic;

namespace ObmeLix.Core.Database
{
    public abstract class SQLConnect : IDisposable
    {
        public abstract DatabaseType Type { get; }

        public string DataSource = string.Empty;
        public bool IntegratedSecurity = false;
        public string InitialCatalog = string.Empty;
        public string UserID = string.Empty;
        public string Password = string.Empty;

        protected abstract string ConnectionString { get; }

        protected SQLConnect() { }

        /// <summary>
        /// Null means there is no connection. IsOpened, CreateCommand and BeginTransaction all read
        /// this field, and Dispose sets it back to null, so a later CreateCommand calls Open again.
        /// </summary>
        protected DbConnection connection = null;

        public static int Timeout = 30;

        public abstract bool Open();

        public abstract string EscapePath(string text);

        public abstract string SQLSelectCount(int count, string sql);

        public abstract string EscapeValue(string value);

        public abstract string EscapeChar { get; }

        public abstract string NocaseChar { get; }

        public abstract string[] SQLQueryCreateMaster { get; }

        public abstract string[] SQLQueryCreateRevision { get; }

        public abstract string[] SQLQueryCreateBranch { get; }

        public abstract string[] SQLQueryCreateRestore { get; }

        public abstract string[] SQLQueryCreateManagement { get; }

        public abstract string[] SQLQueryCreateFileText { get; }

        public abstract string[] SQLQueryCreateCompare { get; }

        public abstract string[] SQLQueryCreateExclude { get; }

        public abstract string[] SQLQueryCreateSetting { get; }

        public abstract string[] SQLQueryCreateReferRev { get; }

        public abstract string[] SQLQueryCreateLinkedFile { get; }

        public abstract string[] SQLQueryCreateIndexDirectory { get; }

        /// <summary>
        /// A get-only auto-property with no override returns null, not an empty array.
        /// </summary>
        public virtual string[] SQLQueryCreateIndexMaster { get; }

        /// <summary>
        /// The default returns an empty array, so callers that loop over the result do nothing when
        /// no index is defined.
        /// </summary>
        public virtual string[] GetSQLQueryCreateIndexProperty(string propName, DbType type)
        {
            return new string[0];
        }

        public virtual string[] SQLFormatCreateIndexFullText { get; }

        public abstract string SQLQueryIsCreated { get; }

        public abstract string SQLQueryIsColumn { get; }

        public abstract string SQLQueryGetLastAddedID { get; }

        public abstract string SQLQueryWithRecursive { get; }

        public void Dispose()
        {
            // Setting the field to null after disposing keeps a second Dispose harmless and lets
            // the same object reconnect later.
            if (this.connection != null)
            {
                this.connection.Dispose();
                this.connection = null;
            }
        }

        public bool IsOpened
        {
            get
            {
                if (this.connection == null)
                    return false;
                // Only Closed and Broken count as not open, so Connecting, Executing and Fetching
                // are treated as usable.
                if (this.connection.State == ConnectionState.Closed || this.connection.State == ConnectionState.Broken)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Retries the whole create-and-run step while it throws; each failure is logged, kept in
        /// Error.Message for the caller, and a fresh command is built. If no attempt succeeds
        /// before WaitEvents stops, the result is default(T).
        /// </summary>
        public T ExecuteCommand<T>(DbTransaction transaction, Func<DbCommand, T> action)
        {
            // The result is held as object so the lambda can assign it. A null result becomes
            // default(T): for example, an int caller gets 0 when every attempt failed.
            object result = null;
            Utility.WaitEvents(() =>
            {
                try
                {
                    // CreateCommand returns null instead of throwing, and that null is passed to
                    // action as it is.
                    using (var command = this.CreateCommand(transaction))
                    {
                        result = action(command);
                        // Returning false ends the wait loop, while the true returned from the
                        // catch asks WaitEvents to run the lambda again.
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Log.WriteLine(e.ToString());
                    Error.Message = e.Message;
                    return true;
                }
            }, 60);
            // The cast runs outside the retry loop, so a value of the wrong type throws here
            // instead of being retried.
            return result == null ? default(T) : (T)result;
        }

        /// <summary>
        /// Failures are logged, stored in Error.Message and reported as null rather than thrown.
        /// Any transaction passed in should come from this same connection.
        /// </summary>
        public DbCommand CreateCommand(DbTransaction transaction)
        {
            try
            {
                if (!this.IsOpened)
                {
                    if (!this.Open())
                    {
                        return null;
                    }
                }
                var command = this.connection?.CreateCommand();
                if (command == null)
                    return null;
                if (transaction != null)
                {
                    command.Transaction = transaction;
                }
                return command;
            }
            catch (Exception e)
            {
                Log.WriteLine(e.ToString());
                Error.Message = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Unlike CreateCommand, this method has no catch, so exceptions from Open or
        /// BeginTransaction reach the caller.
        /// </summary>
        public DbTransaction BeginTransaction()
        {
            if (!this.IsOpened)
            {
                if (!this.Open())
                {
                    return null;
                }
            }
            return this.connection?.BeginTransaction();
        }

        /// <summary>
        /// The default has no conversion and returns null for any PropData.
        /// </summary>
        public virtual object ConvertSQLDataValue(PropData data)
        {
            return null;
        }

        public virtual string Normalize(string text)
        {
            try
            {
                // NFC composes base letters with combining marks first, so the replacements below
                // see precomposed characters.
                string result = text.Normalize(NormalizationForm.FormC);
                // Small kana become full-size kana, and combining sound marks become their spacing
                // forms.
                result = result.Replace('ゕ', 'か');
                result = result.Replace('ゖ', 'け');
                result = result.Replace('゙', '゛');
                result = result.Replace('゚', '゜');

                char[] banChar = {
                    '\u034f',
                    '\u200b',
                    '\u200c',
                    '\u200d',
                    '\u200e',
                    '\u200f',
                    '\u2028',
                    '\u2029',
                    '\u202a',
                    '\u202b',
                    '\u202c',
                    '\u202d',
                    '\u202e',
                    '\u2061',
                    '\u2062',
                    '\u2063',
                    '\ufeff',
                };
                // The invisible format characters are joined, escaped and wrapped as one regex
                // character class, then removed.
                result = Regex.Replace(result, string.Format("[{0}]", Regex.Escape(banChar.JoinString(string.Empty))), string.Empty);

                char[] spaces = {
                    '\u00a0',
                    '\u11a3',
                    '\u11a4',
                    '\u11a5',
                    '\u11a6',
                    '\u11a7',
                    '\u1680',
                    '\u180e',
                    '\u2000',
                    '\u2001',
                    '\u2002',
                    '\u2003',
                    '\u2004',
                    '\u2005',
                    '\u2006',
                    '\u2007',
                    '\u2008',
                    '\u2009',
                    '\u200a',
                    '\u205f',
                    '\u2060',
                    '\u3164',
                };
                // Space-like characters, including Hangul fillers, each become one ASCII space,
                // which Trim can later remove at the ends.
                result = Regex.Replace(result, string.Format("[{0}]", Regex.Escape(spaces.JoinString(string.Empty))), " ");

                // Widening first lets half-width katakana become hiragana, and Narrow then halves
                // the Latin forms. For example, "ｱＢ" becomes "アＢ", then "あＢ", then "あB".
                result = Strings.StrConv(result, VbStrConv.Wide);
                result = Strings.StrConv(result, VbStrConv.Hiragana);
                result = Strings.StrConv(result, VbStrConv.Narrow);

                // This runs after Narrow so the full-width forms stay full-width. % and _ then no
                // longer act as LIKE wildcards.
                result = result.Replace("%", "％").Replace("_", "＿");
                result = result.ToLower();
                return result.Trim();
            }
            catch (Exception excep)
            {
                // Any exception, including one from null text, logs the input and returns it
                // unchanged.
                Log.WriteLine(text + System.Environment.NewLine + excep.ToString());
                return text;
            }
        }

        /// <summary>
        /// The default returns the path as given.
        /// </summary>
        public virtual string UnescapePath(string text)
        {
            return text;
        }

        /// <summary>
        /// The default reports no known type by returning false, while still setting dbtype to
        /// String.
        /// </summary>
        public virtual bool GetSQLDataType(string propName, out DbType dbtype)
        {
            dbtype = DbType.String;
            return false;
        }
    }
}
