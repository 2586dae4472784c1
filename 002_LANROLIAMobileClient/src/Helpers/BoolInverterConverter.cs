using System;
using System.Globalization;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// Negates a bool in both directions (XAML key "BoolNot"). A value that is no bool counts as
    /// false, so it converts to true.
    /// </summary>
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
