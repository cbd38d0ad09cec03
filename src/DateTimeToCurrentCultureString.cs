using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Class to convertion datatype to user specified format
    /// </summary>
    public class DateTimeToCurrentCultureString : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Proceed conversion
        /// </summary>
        /// <param name="value">input of conversion</param>
        /// <param name="targetType">type of input</param>
        /// <param name="parameter">if in silent mode or not</param>
        /// <param name="culture">type of culture</param>
        /// <returns>converted object</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The culture argument is ignored; the format always comes from the installed UI
            // culture of the operating system.
            return CurrentCultureString(value);
        }

        /// <summary>
        /// Proceed conversion
        /// </summary>
        /// <param name="value">input of conversion</param>
        /// <param name="targetType">type of input</param>
        /// <param name="parameter">if in silent mode or not</param>
        /// <param name="culture">type of culture</param>
        /// <returns>converted object</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // No parsing back happens; the displayed string is returned to the source unchanged.
            return value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Current culture conversion
        /// </summary>
        /// <param name="input">input</param>
        /// <returns>conversion</returns>
        public static string CurrentCultureString(object input)
        {
            // InstalledUICulture is the OS install language, not the current thread or user
            // culture, so the pattern is the same for every user on the machine.
            var dateFormat = CultureInfo.InstalledUICulture.DateTimeFormat.ShortDatePattern;
            // Anything that is not a DateTime, including null, becomes DateTime.MinValue, e.g.
            // "1/1/0001" under the en-US pattern "M/d/yyyy".
            return (input as DateTime?).GetValueOrDefault().ToString(dateFormat);
        }
    }
}
