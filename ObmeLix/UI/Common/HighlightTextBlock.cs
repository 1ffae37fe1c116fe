/*
 * Shows a text cut down to the parts around search matches, with the matched characters colored.
 * Whenever Highlight changes, the handler reads the full text from Tag and finds every occurrence
 * of each search term. It keeps each matched character plus HistorySearchCharCount characters on
 * either side, taking the width and the colors from the enclosing history window. The control's
 * content is then rebuilt as one Run per kept character.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

using ObmeLix.Common;
using ObmeLix.UI.History;

namespace ObmeLix.UI.Common
{
    /// <summary>
    /// ハイライト表示するTextBlock
    /// </summary>
    public class HighlightTextBlock : System.Windows.Controls.TextBlock
    {
        /// <summary>
        /// ハイライトプロパティ
        /// </summary>
        public static DependencyProperty HighlightProperty
            = DependencyProperty.Register("Highlight", typeof(string), typeof(HighlightTextBlock), new UIPropertyMetadata("Highlight", OnHighlightChanged));

        /// <summary>
        /// ハイライト
        /// </summary>
        public string Highlight
        {
            get { return (string)GetValue(HighlightProperty); }
            set { SetValue(HighlightProperty, value); }
        }

        /// <summary>
        /// ハイライトプロパティ変化時
        /// </summary>
        public static void OnHighlightChanged(DependencyObject s, DependencyPropertyChangedEventArgs e)
        {
            var textBlock = s as HighlightTextBlock;
            if (textBlock == null) return;

            var window = textBlock.GetHistoryWindow();
            if (window == null) return;

            // The full text comes from Tag because Text is emptied below and would not hold the
            // source on a later change.
            var textAll = textBlock.Tag.ToString(); // Text取得
            if (string.IsNullOrEmpty(textAll)) return;

            var searchCondition = e.NewValue.ToString();
            if (string.IsNullOrEmpty(searchCondition)) return;

            List<string> conditions;
            List<string> orConditions;
            if (!Utility.GetSearchConditionList(searchCondition, out conditions, out orConditions)) return;

            // AND and OR terms are merged, so a match of any single term is highlighted.
            conditions.AddRange(orConditions);

            // Each line break becomes one space, so the length and all indexes still match the
            // original text.
            textAll = textAll.Replace("\r"," ").Replace("\n"," ");

            // Maps a character index to true for a matched character or false for surrounding
            // context.
            Dictionary<int, bool> showChars = new Dictionary<int, bool>();
            foreach (string condition in conditions)
            {
                int startIndex = 0;
                while ((startIndex = textAll.IndexOf(condition, startIndex, StringComparison.OrdinalIgnoreCase)) >= 0)
                {
                    int lastIndex = startIndex + condition.Length;

                    int addStartIndex = startIndex - window.HistorySearchCharCount;
                    // Example: text "abcdefgh", term "de" and a count of 2 give a match at 3 to 5,
                    // so indexes 1 to 6 are kept, with "bc" and "fg" as context and "de"
                    // highlighted; indexes outside the text are skipped.
                    while (addStartIndex < lastIndex + window.HistorySearchCharCount)
                    {
                        if (addStartIndex < 0) { addStartIndex++; continue; }
                        if (textAll.Length <= addStartIndex) { addStartIndex++; continue; }

                        var highlight = startIndex <= addStartIndex && addStartIndex < lastIndex;

                        // Context never overwrites an entry but a match always does, so a
                        // character inside any match stays highlighted even when another match's
                        // context covers it.
                        if (!highlight && showChars.ContainsKey(addStartIndex))
                        {
                            addStartIndex++; 
                            continue;
                        }

                        showChars[addStartIndex] = highlight;

                        addStartIndex++;
                    }

                    // The search resumes after the whole match, so overlapping occurrences are not
                    // found.
                    startIndex += condition.Length;

                    if (startIndex >= textAll.Length)
                        break;
                }
            }

            textBlock.Text = string.Empty;
            textBlock.Inlines.Clear();
            // Kept characters are emitted in index order with nothing inserted between separate
            // excerpts.
            foreach (var highlightindex in showChars.Keys.OrderBy(i=>i))
            {
                var run = new Run(textAll.Substring(highlightindex, 1));
                if(showChars[highlightindex])
                {
                    run.Background = new SolidColorBrush(window.HistorySearchHighlightBGColor);
                    run.Foreground = new SolidColorBrush(window.HistorySearchHighlightColor);
                }

                textBlock.Inlines.Add(run);
            }
        }
    }
}
