/*
 * Gives each headset audio call a string constant that names it; both sides must use the same
 * text, so a value can't change on one side alone.
 */
namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This class defines the headset methods in headset audio interface.
    /// </summary>
    public static class HeadsetAudioMethods
    {
        public const string SetHeadsetMute = "SetHeadsetMute";
        public const string GetHeadsetMute = "GetHeadsetMute";
        public const string SetHeadsetMicMute = "SetHeadsetMicMute";
        public const string GetHeadsetMicMute = "GetHeadsetMicMute";
        public const string SetHeadsetSidetoneGain = "SetHeadsetSidetoneGain";
        public const string GetHeadsetSidetoneGain = "GetHeadsetSidetoneGain";
        /// <summary>
        /// The value spells out Microphone while the identifier says Mic, so searching for the wire
        /// text needs the long form.
        /// </summary>
        public const string SetHeadsetMicGain = "SetHeadsetMicrophoneGain";
        public const string GetHeadsetMicGain = "GetHeadsetMicrophoneGain";
        public const string GetHeadsetMasterVolume = "GetHeadsetMasterVolume";
        public const string GetHeadsetChatMixLevel = "GetHeadsetChatMixLevel";
    }
}
