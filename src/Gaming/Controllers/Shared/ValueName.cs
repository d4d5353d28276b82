namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// Maps to protocol commands result
    /// </summary>
    public enum ValueName
    {
        /// <summary>
        /// Each entry keys one value in IInitialValues, filled from a protocol command result;
        /// AllSet depends on every key being set.
        /// </summary>
        MicState,
        HeadsetBatteryState,
        HeadsetFwVersion,
        DongleFwVersion,
        LedEngineFwVersion,
        ApiVersion,
        /// <summary>
        /// Settings and EqualizerControl are fetched from the device together with the firmware
        /// versions.
        /// </summary>
        Settings,
        EqualizerControl
    }
}
