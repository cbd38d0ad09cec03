using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Class to convert first character to upper
    /// </summary>
    public class FirstCharToUpperConverter : MarkupExtension, IValueConverter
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
            // Only non-empty strings reach FirstCharToUpper, so a binding never triggers its
            // exception. Null and other types pass through unchanged.
            return value is string text && text.Length > 0 ? FirstCharToUpper(text) : value;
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
            // The capitalised text is sent back to the source unchanged, since the original casing
            // cannot be recovered.
            return value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Provides input value
        /// </summary>
        /// <param name="input">input</param>
        /// <returns>string of value</returns>
        /// <exception cref="ArgumentException">when string is empty</exception>
        public static string FirstCharToUpper(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                 // The same exception and message are used for both null and empty input.
                 throw new ArgumentException("input is null");
            }

            // ToUpperInvariant gives the same result under every culture, e.g. "install" becomes
            // "Install" even under Turkish, where the culture-aware upper case would be a dotted
            // capital I. The rest of the string is kept as is.
            return input.First().ToString().ToUpperInvariant() + input.Substring(1);
        }
    }
}
