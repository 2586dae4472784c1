/*
 * Wraps phone calls and SMS sending, with flags reporting whether call status, ending calls and
 * background SMS are supported.
 */
namespace LANROLIA.MobileClient.TelephonyManagement
{
	public interface ITelephonyControlImpl
	{
		void Initialize();

		void Call(string phoneNumber);

		bool IsCallStatusFunctionSupported { get; }

		bool IsEndCallFunctionSupported { get; }

		void EndCall();

		bool CanSendSmsInBackground { get; }

		void SendSms(string recipient, string message);

		void SendSmsInBackground(string recipient, string message);
	}
}
