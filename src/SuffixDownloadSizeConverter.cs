/*
 * WPF converter, also usable directly as a XAML markup extension, that turns a byte count into a
 * rate string with a binary-scaled unit such as "1.5 KB/s". Under hu-HU it uses "/mp" suffixes,
 * and converting back returns the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace JaldeMex.SoftwareUpdate
{
    public class SuffixDownloadSizeConverter : MarkupExtension, IValueConverter
    {
        public SuffixDownloadSizeConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ConvertValue(value);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;

        public object ConvertValue(object value)
        {
            try
            {
                // Negative input is clamped to zero
                var bytes = System.Convert.ToInt64(value);

                if (bytes < 0)
                {
                    bytes = 0;
                }

                string[] suffix;

                if (CultureInfo.CurrentCulture.Name.ToUpperInvariant() == "HU-HU")
                {
                    // Hungarian culture
                    suffix = new[] { "B/mp", "KB/mp", "MB/mp", "GB/mp", "TB/mp", "PB/mp", "EB/mp" };
                }
                else
                {
                    // Other
                    suffix = new[] { "B/s", "KB/s", "MB/s", "GB/s", "TB/s", "PB/s", "EB/s" };
                }

                if (bytes == 0)
                {
                    // Zero, including null input, which Convert.ToInt64 maps to 0, returns "0B/s"
                    // with no space. This branch also keeps Math.Log from receiving 0.
                    return "0" + suffix[0];
                }

                var absoluteValue = Math.Abs(bytes);
                // The floor of the base-1024 logarithm picks the unit: 1536 gives about 1.06, so
                // index 1, and 1536 / 1024 = 1.5, giving "1.5 KB/s". long.MaxValue reaches index
                // 6, the last suffix.
                var placeValue = System.Convert.ToInt32(Math.Floor(Math.Log(absoluteValue, 1024)));

                var number = Math.Round(absoluteValue / Math.Pow(1024, placeValue), 2);

                // Invariant culture always formats with '.' as the decimal separator, whatever the
                // suffix language.
                return (Math.Sign(bytes) * number).ToString(CultureInfo.InvariantCulture) + " " + suffix[placeValue];
            }
            catch (Exception)
            {
                // Non-numeric input, such as a string that does not parse as a number, ends here.
                return "N/A";
            }
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
