// Stand-in for Plugin.SimpleAudioPlayer's ISimpleAudioPlayer: the members the app calls.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer : IDisposable
    {
        /// <summary>
        /// Plays the sound again from the start when it ends.
        /// </summary>
        bool Loop { get; set; }

        bool IsPlaying { get; }

        /// <summary>
        /// Reads the sound from the stream; false when the stream holds no sound.
        /// </summary>
        bool Load(Stream audioStream);

        void Play();

        void Stop();
    }
}
