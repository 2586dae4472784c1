// Stand-in for Plugin.SimpleAudioPlayer (CrossSimpleAudioPlayer): the phone's audio player; what it
// plays and stops is recorded as "[phone] sound" requests in PhoneStandIn.PhoneState.
using System;

namespace Plugin.SimpleAudioPlayer
{
    public static class CrossSimpleAudioPlayer
    {
        private static readonly Lazy<ISimpleAudioPlayer> s_current = new Lazy<ISimpleAudioPlayer>(CreateSimpleAudioPlayer);

        /// <summary>
        /// The app-wide player.
        /// </summary>
        public static ISimpleAudioPlayer Current => s_current.Value;

        /// <summary>
        /// A player of its own, e.g. for the alarm sound.
        /// </summary>
        public static ISimpleAudioPlayer CreateSimpleAudioPlayer()
        {
            return new PhoneAudioPlayer();
        }
    }
}
