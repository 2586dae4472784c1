using Plugin.SimpleAudioPlayer;

namespace LANROLIA.MobileClient.AppControl
{
    /// <summary>
    /// Platform part of AudioPlayerControl: loads the sound into the player and adds what the
    /// platform does beside it (e.g. vibration). The Request* calls may veto the action.
    /// </summary>
    public interface IAudioPlayerControlDeviceSpecific
    {
        bool Initialize(ISimpleAudioPlayer player, string filename);

        void Initialized();

        bool RequestToPlay();

        void Playing();

        bool RequestToStop();

        void Stopped();

        void Disposed();
    }
}
