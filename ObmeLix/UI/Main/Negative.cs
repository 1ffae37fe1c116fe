/*
 * A one-way WPF value converter that negates a double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ObmeLix.UI.Main
{
    /// <summary>
    /// Converts a input double value to the negative value.
    /// </summary>
    class Negative : IValueConverter
    {
        #region Singleton

        /// <summary>
        /// Returns a new converter on every read rather than a shared instance.
        /// </summary>
        public static Negative Instance
        {
            get { return new Negative(); }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// For example, 2.5 becomes -2.5; any value that is not a boxed double, null included,
        /// throws ArgumentException.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if ((value is double))
                return (-1 * (double)value);
            else
                throw new ArgumentException();
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
