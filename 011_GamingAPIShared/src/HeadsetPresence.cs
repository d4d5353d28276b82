namespace Gaming.API.Shared
{
    /// <summary>
    /// No explicit values: Present is 0, NotPresent is 1, matching DonglePresence.
    /// </summary>
    public enum HeadsetPresence
    {
        Present,
        NotPresent
    }
}
