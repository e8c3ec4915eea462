/*
 * Turns a XAML converter parameter into a size scaled by the larger of DeviceSpecificDef.ScaleW
 * and ScaleH, for use on both width and height; the bound value is ignored. Convert reads a
 * numeric parameter directly, or passes a string to ConvertFromInvariantString, which accepts an
 * invariant number or a NamedSize label font size. Both scale factors are read on every call, so
 * the result follows their current values. ConvertBack returns the value unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ralrovio.Utils;

namespace ralrovio.Converter
{
    /// <summary>
    /// dimension maximum adjustment
    /// /!\ use this para adjust  Width AND Height
    /// </summary>
    public class AdjustMaxWH : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double elemSize = 1, pValue = 0, scale;

            // With no parameter, the target receives this text instead of a number.
            if (parameter == null)
            {
                return "Xaml Wrong Parameter";
            }
            // Numeric parameters must be double, float or int. Other non-string types leave pValue
            // at 0 and produce 0.
            if ((parameter is double) || (parameter is float) || (parameter is int))
            {
                pValue = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            }
            else if (parameter is string)
            {
                // Parse failures are logged, not rethrown, so an unreadable string such as "small"
                // yields a size of 0.
                try
                {
                    pValue = ConvertFromInvariantString((string)parameter);
                }
                catch (Exception e)
                {
                    LOGUtils.Log("DPI Min", e.Message, 2, true);
                }
            }

            // Example: ScaleW 1.2 and ScaleH 1.5 give scale 1.5, so parameter "20" becomes 30. The
            // element therefore grows with whichever axis stretches more.
            scale = Math.Max(DeviceSpecificDef.ScaleW, DeviceSpecificDef.ScaleH);
            elemSize = pValue * scale;
            LOGUtils.Log("DPI Min", "Param " + parameter + " => " + elemSize);
            return elemSize;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        private FontSizeConverter converter = new FontSizeConverter();
        /// <summary>
        /// Accepts an invariant number first, then an exact case-sensitive NamedSize name after
        /// trimming, then Enum.TryParse. Any other input, including null, ends in an
        /// InvalidOperationException that Convert catches.
        /// </summary>
        private double ConvertFromInvariantString(string value)
        {
            if (value != null)
            {
                double result;
                // Number style permits spaces, a sign, a '.' decimal and ',' separators, so
                // "1,000" gives 1000. Exponents are not accepted.
                if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }
                value = value.Trim();
                if (value.Equals("Default", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Default, typeof(Label), false);
                }
                if (value.Equals("Micro", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Micro, typeof(Label), false);
                }
                if (value.Equals("Small", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Small, typeof(Label), false);
                }
                if (value.Equals("Medium", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Medium, typeof(Label), false);
                }
                if (value.Equals("Large", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label), false);
                }
                if (value.Equals("Body", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Body, typeof(Label), false);
                }
                if (value.Equals("Caption", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Caption, typeof(Label), false);
                }
                if (value.Equals("Header", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Header, typeof(Label), false);
                }
                if (value.Equals("Subtitle", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Subtitle, typeof(Label), false);
                }
                if (value.Equals("Title", StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Title, typeof(Label), false);
                }
                NamedSize result55;
                // Covers NamedSize names not checked explicitly above, still case-sensitively.
                if (Enum.TryParse<NamedSize>(value, out result55))
                {
                    return Device.GetNamedSize(result55, typeof(Label), false);
                }
            }
            throw new InvalidOperationException(string.Format("Cannot convert \"{0}\" into {1}", value, typeof(double)));
        }
    }
}
