/*
 * Binding converter that negates boolean values and passes every other value, including null,
 * through unchanged. As a markup extension it returns itself, so XAML can use it inline without
 * declaring a resource.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Class to interpret FALSE as TRUE
    /// </summary>
    public class BoolInverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return !((bool)value);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negation is its own inverse, so reusing Convert restores the source value.
            return Convert(value, targetType, parameter, culture);
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
