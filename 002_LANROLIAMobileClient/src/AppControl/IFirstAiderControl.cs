namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// The alarm lifecycle of this device's first aider, as AppControl drives it.
    /// </summary>
    public interface IFirstAiderControl : IFirstAider
    {
        void CheckIfHelpStillIsNeeded();

        void NotifyAskingForHelp(ConfigurationManager.ConfigurationManager.EAlarmType alarmType, bool isTestAlarm);

        void NotifyIHelp();

        void NotifySiteReached();

        void NotifyHelpDeclined();

        bool OnAskForHelpForSite(AlarmPayload payload);
    }
}
