/*
 * A test window that builds search indexes for one file, or for every file under a folder, on a
 * BackgroundWorker, and shows the latest result. The click handler disables the button, sets a
 * wait cursor, and passes the path, exclude patterns and two flags as an object array. DoWork
 * unpacks the array, switches on the settings the indexer reads, and either indexes one path or
 * recurses through CreateIndex. Each outcome goes to the log and to ProgressChanged.
 * RunWorkerCompleted restores the button and cursor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using ObmeLix.Common;
using PathIO = ObmeLix.Common.PathIO;
using PathIOEx = ObmeLix.Common.PathIOEx;
using Error = ObmeLix.Common.Error;
using Log = ObmeLix.Common.Log;
using Utility = ObmeLix.Common.Utility;

namespace ObmeLix.UI.Test
{
    /// <summary>
    /// IndexerTest.xaml の相互作用ロジック
    /// </summary>
    public partial class IndexerTestWindow : Window
    {
        /// <summary>
        /// A running number shared by all log lines. It is reset per run and advanced for each
        /// start, exclusion and result line, so one indexed file uses two numbers.
        /// </summary>
        ulong count = 0;
        BackgroundWorker bgworker = new BackgroundWorker();

        public IndexerTestWindow()
        {
            InitializeComponent();

            bgworker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
            bgworker.ProgressChanged += new ProgressChangedEventHandler(BackgroundWorker_ProgressChanged);
            bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
            // Must be true before DoWork calls ReportProgress, which throws otherwise.
            bgworker.WorkerReportsProgress = true;
        }

        private void ExecButton_Click(object sender, RoutedEventArgs e)
        {
            ObmeLix.Common.Utility.SetCursor(this, System.Windows.Input.Cursors.Wait);
            this.ExecButton.IsEnabled = false;
            // DoWork reads the array with an index counter, so the order here must match.
            // IsChecked is a nullable bool, and Convert.ToBoolean turns null into false.
            bgworker.RunWorkerAsync(new object[] { PathText.Text, ExcludeText.Text, DetailLog.IsChecked, IndexTextLog.IsChecked });
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Setting.TLSetting.System.OwnSearchEnable = true;        // 有効化にすることを忘れないように
                count = 0;
                object[] args = e.Argument as object[];
                if (args == null)
                    return;
                int index = 0;
                string path = Convert.ToString(args[index++]);
                // Patterns are split on ASCII spaces and full-width spaces. Consecutive spaces
                // give empty patterns, which the matcher skips.
                string[] excludeargs = Convert.ToString(args[index++]).Split(new char[] { ' ', '　' });
                bool detaillog = Convert.ToBoolean(args[index++]);
                bool istext = Convert.ToBoolean(args[index++]);
                Setting.TLSetting.System.IndexOutputLog = detaillog;

                // An existing folder is indexed recursively. Any other path is passed to the
                // indexer as a single file.
                if (PathIO.ExistsFolder(path))
                {
                    // フォルダは再帰的
                    CreateIndex(path, excludeargs, istext);
                }
                else
                {
                    Error.Init();
                    Log.WriteLine2(string.Format("開始({0:#,0}) ({1}) : {2}", count++, DateTime.Now, path));

                    string result = string.Empty;
                    if (ObmeLix.Core.Manager.SearchManagerIndex.Create(path))
                    {
                        result = string.Format("成功({0:#,0}) : {1}", count++, path);
                    }
                    else
                    {
                        result = string.Format("失敗({0:#,0}) : {1}", count++, path);
                    }
                    if (istext)
                    {
                        string indexText = ObmeLix.Core.Manager.SearchManagerIndex.IndexText;
                        result += string.Format("インデックステキスト({0:#,0}) : {1}", indexText.Length, indexText);
                    }
                    string errorText = Error.GetMessageText(true);
                    if (!string.IsNullOrEmpty(errorText))
                    {
                        result += "エラーメッセージ : " + errorText;
                    }
                    // The single-file branch reports after appending the index and error text, so
                    // the window shows the full result.
                    bgworker.ReportProgress(0, result);

                    Log.WriteLine2(result);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so RunWorkerCompleted receives no Error
                // for them.
                Log.WriteLine(ex);
            }
        }

        private void CreateIndex(string folderpath, System.Collections.Generic.IEnumerable<string> excludes, bool istext)
        {
            if (string.IsNullOrEmpty(folderpath))
                return;

            string[] files = ObmeLix.Common.PathIOEx.GetFiles(folderpath, ObmeLix.Setting.TLSetting.IsExcludeForIndex, false);
            if (files != null)
            {
                foreach (string f in files)
                {
                    Error.Init();
                    string path = ObmeLix.Common.PathIO.GetFullPath(f);

                    // Each pattern is a wildcard matched against the file name: it is escaped, *
                    // becomes .* and ? becomes .?, and matching ignores case. The regex is
                    // unanchored, so '*.log' becomes '.*\.log', and 'tmp' also matches
                    // 'mytmp.txt'.
                    if (excludes.Any(pattern => string.IsNullOrEmpty(pattern) ? false : System.Text.RegularExpressions.Regex.IsMatch(ObmeLix.Common.PathIO.GetFileName(path), System.Text.RegularExpressions.Regex.Escape(pattern).Replace(System.Text.RegularExpressions.Regex.Escape("*"), ".*").Replace(System.Text.RegularExpressions.Regex.Escape("?"), ".?"), System.Text.RegularExpressions.RegexOptions.IgnoreCase)))
                    {
                        Log.WriteLine2(string.Format("除外({0:#,0}) ({1}) : {2}", count++, DateTime.Now, path));
                        continue;
                    }

                    Log.WriteLine2(string.Format("開始({0:#,0}) ({1}) : {2}", count++, DateTime.Now, path));

                    string result = string.Empty;
                    if (ObmeLix.Core.Manager.SearchManagerIndex.Create(path))
                    {
                        result = string.Format("成功({0:#,0}) : {1}", count++, path);
                    }
                    else
                    {
                        result = string.Format("失敗({0:#,0}) : {1}", count++, path);
                    }
                    // Reported before the index and error text are appended, so the window shows
                    // only the success or failure line while the log receives the full text.
                    bgworker.ReportProgress(0, result);

                    Utility.Sleep(1);

                    if (istext)
                    {
                        string indexText = ObmeLix.Core.Manager.SearchManagerIndex.IndexText;
                        result += string.Format("インデックステキスト({0:#,0}) : {1}", indexText.Length, indexText);
                    }
                    string errorText = Error.GetMessageText(true);
                    if (!string.IsNullOrEmpty(errorText))
                    {
                        result += "エラーメッセージ : " + errorText;
                    }

                    Log.WriteLine2(result);
                }
            }

            // Subfolders are handled after this folder's files, depth first, with the same
            // patterns and flags.
            string[] folders = PathIOEx.GetFolders(folderpath, ObmeLix.Setting.TLSetting.IsExcludeForIndex, false);
            if (folders != null)
            {
                foreach (string f in folders)
                {
                    CreateIndex(f, excludes, istext);
                }
            }
        }
        private void BackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Each report replaces the whole text, so only the latest result is shown, under the
            // log file path.
            this.ResultText.Text = "ログファイルの出力先：" + Log.FilePath;
            this.ResultText.Text += System.Environment.NewLine;
            this.ResultText.Text += e.UserState.ToString();
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            string res = "テスト終了";
            if (e.Error != null)
            {
                res += "例外エラー：" + e.Result.ToString();
            }
            this.ResultText.Text = "ログファイルの出力先：" + Log.FilePath;
            this.ResultText.Text += res;

            // Re-enables the button and clears the wait cursor set by the click handler.
            this.ExecButton.IsEnabled = true;
            ObmeLix.Common.Utility.SetCursor(this, null);
        }

    }
}
