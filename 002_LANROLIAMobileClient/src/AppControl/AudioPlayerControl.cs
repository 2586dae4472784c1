/*
 * Wraps a looping sound player for the alarm sounds. The constructor creates a cross-platform
 * player and hands it, with the sound name, to the platform part, which loads the sound. The loop
 * flag is set only when that load reports success. Play and StopPlay each ask the platform part
 * for permission before acting and report to it afterwards, and Dispose releases the player and
 * tells the platform part.
 */
using System;
using Plugin.SimpleAudioPlayer;
using Serilog;
using Xamarin.Forms;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// Plays one of the alarm sounds in a loop until stopped; the platform part
    /// (IAudioPlayerControlDeviceSpecific) loads the sound and may add vibration.
    /// </summary>
    public class AudioPlayerControl : IDisposable
    {
        protected ILogger ClassLog { get; } = Log.ForContext<AudioPlayerControl>();

        private readonly IAudioPlayerControlDeviceSpecific m_deviceSpecific;
        private ISimpleAudioPlayer m_player;
        /// <summary>
        /// Stays false when the platform part is missing or loading fails or throws; Play and
        /// StopPlay then do nothing, which also keeps them from calling m_deviceSpecific when it is
        /// null.
        /// </summary>
        private readonly bool m_initialized;

        /// <param name="filename">Name of the raw sound resource (AvailableAlarmSounds' Item2).</param>
        public AudioPlayerControl(string filename)
        {
            m_deviceSpecific = DependencyService.Get<IAudioPlayerControlDeviceSpecific>();
            // The player is created even when no platform part exists, so Dispose still has
            // something to release.
            m_player = CrossSimpleAudioPlayer.CreateSimpleAudioPlayer();
            if (m_deviceSpecific == null)
            {
                ClassLog.Error("No platform audio player registered -> sound {Sound} cannot be played", filename);
                return;
            }
            try
            {
                m_initialized = m_deviceSpecific.Initialize(m_player, filename);
                if (m_initialized)
                {
                    m_player.Loop = true;
                    m_deviceSpecific.Initialized();
                }
            }
            catch (Exception e)
            {
                ClassLog.Error(e, "Sound {Sound} could not be loaded", filename);
            }
        }

        public void Play()
        {
            // Short-circuiting means RequestToPlay is asked only once the player is loaded; a
            // false answer skips playback and the Playing notification.
            if (!m_initialized || m_player == null || !m_deviceSpecific.RequestToPlay())
            {
                return;
            }
            m_player.Play();
            m_deviceSpecific.Playing();
        }

        public void StopPlay()
        {
            if (!m_initialized || m_player == null || !m_deviceSpecific.RequestToStop())
            {
                return;
            }
            m_player.Stop();
            m_deviceSpecific.Stopped();
        }

        public void Dispose()
        {
            // m_player is set to null after disposal, so a second Dispose returns here and the
            // platform part is told only once.
            if (m_player == null)
            {
                return;
            }
            m_player.Dispose();
            m_player = null;
            m_deviceSpecific?.Disposed();
        }
    }
}
