/*
 * Value converter, also usable inline as a XAML markup extension, that turns a double into true
 * when it exceeds 80 and into false otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;

namespace JaldeMex.SoftwareUpdate
{
    public class UpdateDescriptionSizeConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertValue(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// Only a boxed double passes the type test, so an int such as 100, a string or null gives
        /// false. For example, 80.0 gives false and 80.5 gives true.
        /// </summary>
        public object ConvertValue(object value)
        {
            bool returnValue = false;
            try
            {
                if (value is double)
                {
                    var dblVal = (double)value;
                    if (dblVal > 80.00)
                    {
                        returnValue = true;
                    }
                }
            }
            catch (Exception)
            {
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Returning the instance lets XAML use the converter inline without declaring a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
