using System.Diagnostics.CodeAnalysis;

namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This class defines event(name) in headset audio interface.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class HeadsetAudioEvents
    {
        /// <summary>
        /// The value is the event name both sides send and match, so renaming the constant is fine
        /// but changing the string is not.
        /// </summary>
        public const string VolumeChanged = "VolumeChanged";
        public const string MuteChanged = "MuteChanged";
        public const string MicMuteChanged = "MicMuteChanged";
    }
}
