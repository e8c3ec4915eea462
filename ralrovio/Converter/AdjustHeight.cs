/*
 * Turns a XAML converter parameter into a height scaled by DeviceSpecificDef.ScaleH; the bound
 * value plays no part in the result. Convert reads a numeric parameter directly, or hands a string
 * to ConvertFromInvariantString, which reads it as an invariant number or as a NamedSize label
 * font size. ConvertBack passes the value through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ralrovio.Utils;

namespace ralrovio.Converter
{
    /// <summary>
    /// Image height adjustment converter
    /// </summary>
    public class AdjustHeight : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double elemHeight = 1, pValue = 0, scale;
            // A missing parameter yields a string rather than a double, so the target property
            // receives text instead of a height.
            if (parameter == null)
            {
                return "Xaml Wrong Parameter";
            }
            // Only double, float and int are read as numbers. Any other non-string type, such as
            // long or decimal, leaves pValue at 0, so the result is 0.
            if ((parameter is double) || (parameter is float) || (parameter is int))
            {
                pValue = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            }
            else if (parameter is string)
            {
                // A failed parse is logged and swallowed, so the height falls back to 0 instead of
                // the exception reaching the binding.
                try
                {
                    pValue = ConvertFromInvariantString((string)parameter);
                }
                catch (Exception e)
                {
                    LOGUtils.Log("DPI Height", e.Message, 2, true);
                }
            }
            scale = DeviceSpecificDef.ScaleH;
            // Example: parameter "20" with ScaleH 1.5 gives 30. Parameter "Small" gives the
            // platform's small Label font size times 1.5.
            elemHeight = pValue * scale;
            LOGUtils.Log("DPI Height", "Param " + parameter + " => " + elemHeight);

            return elemHeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }


        /// <summary>
        /// Tries, in order: an invariant-culture number, then an exact case-sensitive NamedSize
        /// name after trimming, then Enum.TryParse. Anything else throws InvalidOperationException,
        /// which Convert catches.
        /// </summary>
        private double ConvertFromInvariantString(string value)
        {
            if (value != null)
            {
                double result;
                // NumberStyles.Number allows surrounding spaces, a sign, a '.' decimal point and
                // ',' group separators, so "1,000.5" gives 1000.5. An exponent form such as "1e3"
                // is rejected here.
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
                // Picks up NamedSize names that have no explicit check above. It is case-sensitive
                // like those checks, so "small" still ends in the throw.
                if (Enum.TryParse(value, out result55))
                {
                    return Device.GetNamedSize(result55, typeof(Label), false);
                }
            }

            throw new InvalidOperationException(string.Format("Cannot convert \"{0}\" into {1}", value, typeof(double)));
        }
    }
}
