namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This class Headset State events which are the same for both AW and Generic Headset prototype
    ///     interface
    /// </summary>
    public static class HeasetStateEvents
    {
        /// <summary>
        /// The class name is spelled "Heaset"; callers refer to it by that spelling, so renaming it
        /// breaks them at compile time.
        /// </summary>
        public const string HeadsetBatteryLow = "HeadsetBatteryLow";
        public const string BatteryStateChanged = "BatteryStateChanged";
        public const string HeadsetPresenceChanged = "HeadsetPresenceChanged";
        public const string DonglePresenceChanged = "DonglePresenceChanged";
    }
}
