using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// Notifications of the platform (alarm, version out of date).
    /// </summary>
    public interface ICrossNotifications
    {
        void Show(ConfigurationManager.ConfigurationManager.EAlarmType alarmType);

        void ShowCurrentVersionOutOfDate(Version currentVersion, Version minimumVersion);

        /// <summary>
        /// Removes the alarm notification.
        /// </summary>
        void Remove();

        Task<bool> AskTrackingAuthorization();
    }

    public static class CrossNotifications
    {
        /// <summary>
        /// The platform's notification service, registered with the DependencyService.
        /// </summary>
        public static ICrossNotifications Notification()
        {
            return DependencyService.Get<ICrossNotifications>();
        }
    }
}
