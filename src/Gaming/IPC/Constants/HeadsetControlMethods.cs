namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This class defines the headset methods which are the same for AW and Generic Control interfaces.
    /// </summary>
    public static class HeadsetControlMethods
    {
        /// <summary>
        /// Shared by the AW and Generic control interfaces, so a value change affects both.
        /// </summary>
        public const string SetApplicationState = "SetApplicationState";
        public const string GetApplicationState = "GetApplicationState";
        public const string SetPowerSavingsMode = "SetPowerSavingsMode";
        public const string GetPowerSavingsMode = "GetPowerSavingsMode";
        public const string ResetUserSettings = "ResetUserSettings";
    }
}
