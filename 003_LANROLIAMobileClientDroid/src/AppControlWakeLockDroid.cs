/*
 * Holds a full wake lock that also turns the screen on, acquired as soon as Factory builds an
 * instance and released by Dispose; a second Dispose does nothing because the field is cleared.
 */
using LANROLIA.MobileClient.AppControl;
using Android.App;
using Android.Content;
using Android.OS;

namespace LANROLIA.MobileClient.Droid
{
	public class AppControlWakeLockDroid : AppControlWakeLock
	{
		public static AppControlWakeLockDroid Factory() => new AppControlWakeLockDroid();
		private PowerManager.WakeLock m_lock;

		private AppControlWakeLockDroid()
		{
			var manager = (PowerManager)Application.Context.GetSystemService(Context.PowerService);
			m_lock = manager.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup, nameof(AppControlWakeLockDroid));
			m_lock.Acquire();
		}

		public override void Dispose()
		{
			if (m_lock == null) return;

			m_lock.Release();
			m_lock = null;
		}
	}
}
