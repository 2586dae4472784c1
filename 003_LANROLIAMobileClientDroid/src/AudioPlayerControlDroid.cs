/*
 * Handles the Android part of alarm audio: it loads a sound from the app's raw resources into the
 * shared player and, once playback is reported, drives a repeating vibration. The alarm flag and
 * loop counter are shared between the player callbacks and the background vibration task.
 */
using LANROLIA.MobileClient.AppControl;
using Android.Content;
using Android.Net;
using Plugin.CurrentActivity;
using Plugin.SimpleAudioPlayer;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Uri = Android.Net.Uri;

namespace LANROLIA.MobileClient.Droid
{
	public class AudioPlayerControlDroid : IAudioPlayerControlDeviceSpecific
	{
		public AudioPlayerControlDroid() { }

		private bool m_alarm = false;
		private int m_alarmLoop = 0;

		public bool Initialize(ISimpleAudioPlayer player, string filename)
		{
			// The name must match a field of the raw resource class; for an unknown name GetField
			// returns null and this line throws.
			var resourceId = (int)typeof(MobileClient.Resource.Raw).GetField(filename).GetValue(null);
			var uri = Uri.Parse($"{ContentResolver.SchemeAndroidResource}://{Android.App.Application.Context.PackageName}/{resourceId}");
			Stream fileStream = CrossCurrentActivity.Current.AppContext.ContentResolver.OpenInputStream(uri);
			return player.Load(fileStream);
		}

        public void Initialized() { }

        public bool RequestToPlay() => true;

        /// <summary>
        /// The loop vibrates for 500 ms and then waits 500 ms, so vibration runs almost
        /// continuously until Stopped or Disposed clears the flag, or a later Playing starts its own.
        /// </summary>
        public void Playing()
		{
			m_alarm = true;
			// Each call takes a new loop number, so an earlier task sees the counter change and
			// exits, and only the latest loop vibrates.
			var l_loop = Interlocked.Increment(ref m_alarmLoop);
			Task.Factory.StartNew(async () =>
			{
				while (m_alarm && l_loop == m_alarmLoop)
				{
					Vibration.Vibrate(TimeSpan.FromMilliseconds(500));
					await Task.Delay(500);
				}
			});
		}

		public bool RequestToStop() => true;
		public void Stopped() => m_alarm = false;
		public void Disposed()  => m_alarm = false;
	}
}
