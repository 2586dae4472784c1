using System;
using System.Globalization;
using LANROLIA.MobileClient.Resources;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// Formats the bound value into a text of AppResources. The ConverterParameter is the resource
    /// key, whose text holds the {0} placeholder (e.g. FirstAiderDetails_DistanceDisplay "{0:0} m").
    /// </summary>
    public class ResourceStringFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = parameter as string;
            if (string.IsNullOrEmpty(key))
            {
                return value?.ToString() ?? string.Empty;
            }

            var format = AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key;
            return string.Format(culture ?? CultureInfo.CurrentCulture, format, value);
        }

        /// <summary>
        /// A formatted text cannot be read back into the value, so the source stays unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
