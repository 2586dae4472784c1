// Stand-in for Plugin.SimpleAudioPlayer's player on the phone: it reads the sound into memory and records
// in PhoneStandIn.PhoneState that the sound plays or stops (the phone has no loudspeaker here).
using System;
using System.IO;
using PhoneStandIn;

namespace Plugin.SimpleAudioPlayer
{
    internal class PhoneAudioPlayer : ISimpleAudioPlayer
    {
        private readonly object m_lock = new object();
        private byte[] m_sound;
        private bool m_isPlaying;
        private bool m_disposed;

        public bool Loop { get; set; }

        public bool IsPlaying
        {
            get { lock (m_lock) { return m_isPlaying; } }
        }

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
            {
                return false;
            }
            bool wasPlaying;
            bool loaded;
            using (var memory = new MemoryStream())
            {
                audioStream.CopyTo(memory);
                lock (m_lock)
                {
                    if (m_disposed)
                    {
                        throw new ObjectDisposedException(nameof(PhoneAudioPlayer));
                    }
                    wasPlaying = StopLocked();
                    m_sound = memory.Length > 0 ? memory.ToArray() : null;
                    loaded = m_sound != null;
                }
            }
            if (wasPlaying)
            {
                PhoneState.Request(PhoneRequest.Sound, "stops");
            }
            return loaded;
        }

        public void Play()
        {
            int length;
            lock (m_lock)
            {
                if (m_disposed || m_sound == null || m_isPlaying)
                {
                    return;
                }
                // Playback never ends by itself in this stub: IsPlaying stays true until Stop,
                // Load or Dispose, even when Loop is false. The library's player finishes the
                // sound and raises PlaybackEnded. Here Loop only changes the recorded text.
                m_isPlaying = true;
                length = m_sound.Length;
            }
            PhoneState.Request(PhoneRequest.Sound, $"plays ({length} bytes{(Loop ? ", in a loop" : string.Empty)})");
        }

        public void Stop()
        {
            lock (m_lock)
            {
                if (!StopLocked())
                {
                    return;
                }
            }
            PhoneState.Request(PhoneRequest.Sound, "stops");
        }

        public void Dispose()
        {
            bool wasPlaying;
            lock (m_lock)
            {
                if (m_disposed)
                {
                    return;
                }
                wasPlaying = StopLocked();
                m_disposed = true;
                m_sound = null;
            }
            if (wasPlaying)
            {
                PhoneState.Request(PhoneRequest.Sound, "stops");
            }
        }

        private bool StopLocked()
        {
            var wasPlaying = m_isPlaying;
            m_isPlaying = false;
            return wasPlaying;
        }
    }
}
