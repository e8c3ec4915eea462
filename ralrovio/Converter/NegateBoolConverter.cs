/*
 * Inverts a bound bool. A null value gives false, and ConvertBack returns the value without
 * inverting it.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ralrovio.Converter
{
    public class NegateBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }
            // A non-bool value fails this unboxing cast with InvalidCastException.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
