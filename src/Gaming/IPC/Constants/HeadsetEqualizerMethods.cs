namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This class defines the Headset Equalizer methods which are the same for AW and Generic
    ///     Headset Equalizer interfaces.
    /// </summary>
    public static class HeadsetEqualizerMethods
    {
        /// <summary>
        /// Wire names used by both equalizer interfaces; renaming a value breaks either side that
        /// is not rebuilt.
        /// </summary>
        public const string GetEqualizerControl = "GetEqualizerControl";
        public const string SetEqualizerControl = "SetEqualizerControl";
    }
}
