/*
 * Text box that raises a bubbling Search routed event when Enter is pressed, so handlers can sit
 * on any ancestor element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObmeLix.UI.Common
{
    /// <summary>
    /// 検索テキストボックス（Enterキーで Search イベントを発生）
    /// </summary>
    public class SearchTextBox : TextBox
    {
        /// <summary>
        /// 検索イベント
        /// </summary>
        public static readonly RoutedEvent SearchEvent
            = EventManager.RegisterRoutedEvent("Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        /// <summary>
        /// 検索
        /// </summary>
        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        /// <summary>
        /// Enterキーで検索
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                RaiseEvent(new RoutedEventArgs(SearchEvent));
                // Enter is marked handled and the base handler is skipped, so the TextBox never
                // processes that key; other keys take the normal path.
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }
    }
}
