namespace Gaming.Controllers.Utils
{
    /// <summary>
    /// What the service knows about the machine it runs on.
    /// </summary>
    public interface IGamingSystemInformation
    {
        /// <summary>
        /// True when the machine's manufacturer is the headset's vendor.
        /// </summary>
        bool IsCyberelSystem { get; }
    }
}
