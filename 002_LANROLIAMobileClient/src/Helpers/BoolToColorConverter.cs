using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// Picks a colour by a bool. The ConverterParameter is a colour array (x:Array of Color, e.g.
    /// ColorArray_BG_TestAlarm): index 0 for false, index 1 for true. A value that is no bool counts
    /// as false; a parameter without two colours gives Color.Default.
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is IList colors) || colors.Count < 2)
            {
                return Color.Default;
            }

            var index = value is bool b && b ? 1 : 0;
            return colors[index] is Color color ? color : Color.Default;
        }

        /// <summary>
        /// True when the colour is the one at index 1.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return parameter is IList colors && colors.Count >= 2
                   && value is Color color && colors[1] is Color trueColor && color == trueColor;
        }
    }
}
