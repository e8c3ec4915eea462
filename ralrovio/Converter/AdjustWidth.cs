/*
 * Scales a width given as a XAML converter parameter by the device factor
 * DeviceSpecificDef.ScaleW, ignoring the bound value. Convert turns the parameter into a number.
 * Numeric parameters are used directly. Text goes through ConvertFromInvariantString, which
 * accepts a plain number or a font size name. Convert then multiplies the number by ScaleW.
 * ConvertBack hands the value back untouched.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using ralrovio.Utils;

namespace ralrovio.Converter
{
    public class AdjustWidth : IValueConverter
    { 
        Xamarin.Forms.FontSizeConverter converter = new Xamarin.Forms.FontSizeConverter();

        /// <summary>
        /// Only parameter drives the result; the bound value is never read. A null parameter yields
        /// the string "Xaml Wrong Parameter" instead of a double. A parameter of any type other
        /// than double, float, int or string leaves parameter_value at 0, so the result is 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, 
                               System.Globalization.CultureInfo culture)
        {
            double new_size = 1;
            double parameter_value = 0;

            if (parameter == null)
            {
                return "Xaml Wrong Parameter";
            }

            if (parameter is double || parameter is float || parameter is int)
            {
                parameter_value = System.Convert.ToDouble(parameter);
            }
            else if (parameter is string)
            {
                try
                {
                    // Text that is neither a number nor a known size name makes the helper throw.
                    // The catch logs it at magnitude 2 and parameter_value stays 0, so Convert
                    // returns 0 rather than failing the binding.
                    parameter_value = ConvertFromInvariantString((string)parameter);
                }
                catch(Exception e)
                {
                    LOGUtils.Log("DPI Width", e.Message, 2);
                }
            }

            // For example, a parameter of "10" with ScaleW at 1.5 gives 15.
            new_size = parameter_value * DeviceSpecificDef.ScaleW;

            // Because the last argument is false, LOGUtils.Log builds the entry but writes it
            // neither to the console nor to the log file.
            LOGUtils.Log("DPI Width", "Param " + parameter + " => " + new_size, 0, false);
            return (new_size);
        }

        public object ConvertBack(object value, Type targetType, object parameter, 
                                   System.Globalization.CultureInfo culture)
        {
            return (value);
        }

        /// <summary>
        /// Tries an invariant-culture number first, so "12.5" parses the same in every locale.
        /// NumberStyles.Number allows a sign, a decimal point and thousands separators, but not
        /// exponents. Otherwise the trimmed text is matched case-sensitively against size names,
        /// each resolved by Device.GetNamedSize for a Label.
        /// </summary>
        private double ConvertFromInvariantString(string value)
        {
            if (value != null)
            {
                double result;
                if (Double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
                {
                    return result;
                }

                value = value.Trim();
                const string defaultString = "Default";
                const string microString = "Micro";
                const string smallString = "Small";
                const string mediumString = "Medium";
                const string largeString = "Large";
                const string bodyString = "Body";
                const string captionString = "Caption";
                const string headerString = "Header";
                const string subtitleString = "Subtitle";
                const string titleString = "Title";

                if (value.Equals(defaultString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Default, typeof(Label), false);
                }
                if (value.Equals(microString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Micro, typeof(Label), false);
                }
                if (value.Equals(smallString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Small, typeof(Label), false);
                }
                if (value.Equals(mediumString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Medium, typeof(Label), false);
                }
                if (value.Equals(largeString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label), false);
                }
                if (value.Equals(bodyString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Body, typeof(Label), false);
                }
                if (value.Equals(captionString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Caption, typeof(Label), false);
                }
                if (value.Equals(headerString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Header, typeof(Label), false);
                }
                if (value.Equals(subtitleString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Subtitle, typeof(Label), false);
                }
                if (value.Equals(titleString, StringComparison.Ordinal))
                {
                    return Device.GetNamedSize(NamedSize.Title, typeof(Label), false);
                }

                // Picks up any other NamedSize member name that Enum.TryParse accepts but the
                // explicit checks above did not list.
                NamedSize named;
                if (Enum.TryParse(value, out named))
                {
                    return Device.GetNamedSize(named, typeof(Label), false);
                }
            }

            // Reached for null input and for unrecognised text; Convert catches this exception.
            throw new InvalidOperationException(string.Format("Cannot convert \"{0}\" into {1}", value, typeof(double)));
        }
    }
}
