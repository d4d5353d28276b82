namespace Gaming.API.Shared
{
    /// <summary>
    /// No explicit values: Present is 0, NotPresent is 1, matching DonglePresence.
    /// </summary>
    public enum HeadsetPresence
    {
        Present,
        NotPresent,
        /// <summary>
        /// Reported when the presence cannot be read.
        /// </summary>
        Unknown,
        Connected = Present,
        NotConnected = NotPresent,
        NoHeadsetPresent = NotPresent,
        Away = NotPresent,
        Off = NotPresent
    }
}
