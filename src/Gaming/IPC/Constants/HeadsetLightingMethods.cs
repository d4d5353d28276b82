/*
 * Gives each headset lighting call a string constant whose value is the text naming that call, so
 * client and server must hold identical strings and a renamed value breaks the call until both
 * sides change.
 */
namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This class defines the headset methods in both AW and Generic Headset Lighting interface
    /// </summary>
    public static class HeadsetLightingMethods
    {
        public const string SetLed = "SetLed";
        public const string SetLedAnimation = "SetLedAnimation";
        public const string SetBrightnessLevel = "SetBrightnessLevel";
        public const string GetBrightnessLevel = "GetBrightnessLevel";
        public const string GetLightZoneCount = "GetLightZoneCount";
        public const string GetLightZones = "GetLightZones";
        public const string GetSupportedAnimations = "GetSupportedAnimations";
        public const string SetLightingEnabled = "SetLightingEnabled";
        public const string GetLightingEnabled = "GetLightingEnabled";
        /// <summary>
        /// GetLedAnimation sits apart from SetLedAnimation, but order here has no effect; only each
        /// string value matters.
        /// </summary>
        public const string GetLedAnimation = "GetLedAnimation";
        public const string RestoreBrightnessLevel = "RestoreBrightnessLevel";
        public const string RestoreLed = "RestoreLed";
    }
}
