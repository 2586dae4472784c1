using System;
using System.Globalization;
using LANROLIA.MobileClient.Resources;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// Turns a bool into a text of AppResources. The ConverterParameter is the key prefix, e.g.
    /// "CallHelp_Mode_", and the key read is the prefix followed by "True" or "False". A value that
    /// is no bool (null while a binding path is unresolved) counts as false.
    /// </summary>
    public class Bool2TextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var prefix = parameter as string ?? string.Empty;
            var key = prefix + (value is bool b && b ? "True" : "False");
            return AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key;
        }

        /// <summary>
        /// True when the text is the one of the prefix's "True" key.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var prefix = parameter as string ?? string.Empty;
            var trueText = AppResources.ResourceManager.GetString(prefix + "True", AppResources.Culture);
            return value is string text && text == trueText;
        }
    }
}
