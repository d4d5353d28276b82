namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This class defines Headset Equalizer events which are the same for AW and Generic
    ///     Headset Equalizer interfaces
    /// </summary>
    public static class HeadsetEqualizerEvents
    {
        /// <summary>
        /// Event name shared by the AW and Generic equalizer interfaces; both must match the exact
        /// string.
        /// </summary>
        public const string EqButtonPressed = "EqButtonPressed";
    }
}
