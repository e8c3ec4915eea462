/*
 * Scales a Thickness given as a XAML string parameter by the device factors, stretching Left and
 * Right by DeviceSpecificDef.ScaleW and Top and Bottom by ScaleH. The bound value is ignored, and
 * a non-string parameter gives a zero Thickness.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ralrovio.Converter
{
    /// <summary>
    /// Thickness adjustment converter
    /// </summary>
    public class AdjustThickness : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                return "Xaml Wrong Parameter";
            }
            if (parameter is string)
            {
                string paramToConvert = (string)parameter;
                // ThicknessTypeConverter accepts one, two or four values. With ScaleW 2 and ScaleH
                // 1.5, "10,20" becomes Left and Right 20, Top and Bottom 30. A malformed string
                // throws out of Convert, since nothing here catches it.
                Thickness elemThickness = (Thickness)this.converter.ConvertFromInvariantString(paramToConvert);
                elemThickness.Left = elemThickness.Left * DeviceSpecificDef.ScaleW;
                elemThickness.Top = elemThickness.Top * DeviceSpecificDef.ScaleH;
                elemThickness.Right = elemThickness.Right * DeviceSpecificDef.ScaleW;
                elemThickness.Bottom = elemThickness.Bottom * DeviceSpecificDef.ScaleH;
                return elemThickness;
            }
            return new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        private ThicknessTypeConverter converter = new ThicknessTypeConverter();
    }
}
