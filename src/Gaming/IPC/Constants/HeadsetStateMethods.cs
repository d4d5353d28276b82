namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This class defines the Headset State method which are the same for both AW and Generic
    ///     prototype interfaces
    /// </summary>
    public static class HeadsetStateMethods
    {
        /// <summary>
        /// Values are exact wire names shared by both prototype interfaces.
        /// </summary>
        public const string GetDeviceDescription = "GetDeviceDescription";
        public const string GetBatteryState = "GetBatteryState";
        public const string GetHeadsetFwVersion = "GetHeadsetFwVersion";
        public const string GetApiVersion = "GetApiVersion";
        public const string GetDongleFwVersion = "GetDongleFwVersion";
        public const string GetLedEngineFwVersion = "GetLedEngineFwVersion";
        public const string GetDonglePresence = "GetDonglePresence";
        public const string GetHeadsetPresence = "GetHeadsetPresence";
        /// <summary>
        /// A separate wire name from GetHeadsetPresence, so each is matched independently.
        /// </summary>
        public const string GetHeadsetPresenceAfx2 = "GetHeadsetPresenceAfx2";
    }
}
