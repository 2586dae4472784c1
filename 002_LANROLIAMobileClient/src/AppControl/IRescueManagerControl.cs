/*
 * Extends the rescue view with assembly-internal commands to check, raise, retype and finish an
 * alarm, using configuration alarm types.
 */
using LANROLIA.MobileClient.ConfigurationManager;

namespace LANROLIA.MobileClient.AppControl
{
	internal interface IRescueManagerControl : IRescueManager
	{
		void CheckIfAlarmIsPending();

		void Alarm(ConfigurationManager.ConfigurationManager.EAlarmType alarmType);

		void ChangeAlarmType(ConfigurationManager.ConfigurationManager.EAlarmType alarmType);

		void AlarmFinished();
	}
}
