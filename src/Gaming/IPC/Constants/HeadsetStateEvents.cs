namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This class Headset State events which are the same for both AW and Generic Headset prototype
    ///     interface
    /// </summary>
    public static class HeadsetStateEvents
    {
        public const string HeadsetBatteryLow = "HeadsetBatteryLow";
        public const string BatteryStateChanged = "BatteryStateChanged";
        public const string HeadsetPresenceChanged = "HeadsetPresenceChanged";
        public const string DonglePresenceChanged = "DonglePresenceChanged";
    }
}
