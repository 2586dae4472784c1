using System;
using System.Globalization;
using LANROLIA.MobileClient.Resources;
using Xamarin.Forms;
using EAlarmType = LANROLIA.MobileClient.ConfigurationManager.ConfigurationManager.EAlarmType;

namespace LANROLIA.MobileClient.Helpers
{
    /// <summary>
    /// Shows a client alarm type as its AppResources text (AlarmType_*). NoAlarm, or a value that is
    /// no alarm type, gives an empty text.
    /// </summary>
    public class AlarmType2TextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is EAlarmType alarmType))
            {
                return string.Empty;
            }

            switch (alarmType)
            {
                case EAlarmType.eHeartProblems:
                    return AppResources.AlarmType_HeartProblems;
                case EAlarmType.eTrafficAccident:
                    return AppResources.AlarmType_TrafficAccident;
                case EAlarmType.eDiveAccident:
                    return AppResources.AlarmType_DiveAccident;
                case EAlarmType.eEmergency:
                    return AppResources.AlarmType_Emergency;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The alarm type whose text this is; an unknown text gives NoAlarm.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            foreach (EAlarmType alarmType in Enum.GetValues(typeof(EAlarmType)))
            {
                if (alarmType != EAlarmType.NoAlarm && (string)Convert(alarmType, typeof(string), null, culture) == text)
                {
                    return alarmType;
                }
            }

            return EAlarmType.NoAlarm;
        }
    }
}
