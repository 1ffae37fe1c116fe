/*
 * Display format choices for a value: text, combo box or date-time.
 */
namespace ObmeLix.UI.Search
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public enum FormatType
    {
        eTextFormat,
        eComboFormat,
        eDateTimeFormat
    }
}
