namespace Gaming.IPC.Constants
{
    /// <summary>
    /// This class defines the name of each method in GalraLix 2.0 Interface. 
    /// This file is required on both client and server sides.
    /// </summary>
    public class RenreRaMethods
    {
        /// <summary>
        /// These strings are matched by both client and service, so changing a value breaks calls
        /// until both sides are rebuilt.
        /// </summary>
        public const string PlayAnimation = "PlayAnimation";
        /// <summary>
        /// The value carries a "20" suffix while the constant name does not, keeping it distinct
        /// from GalraLixMethods.GetLightingCapabilities.
        /// </summary>
        public const string GetLightingCapabilities = "GetLightingCapabilities20";
        public const string GetLeds = "GetLeds";
        public const string GetGroups = "GetGroups";
        public const string GetPredefinedAnimations = "GetPredefinedAnimations";
        public const string GetStaticInfo = "GetStaticInfo";
        public const string SetGlobalBrightnessLevel = "SetGlobalBrightnessLevel";
        public const string SetColorsForMacroModes = "SetColorsForMacroModes";
        public const string SetBootupAnimation = "SetBootupAnimation";
        public const string SetDefaultCustomAnimation = "SetDefaultCustomAnimation";
        public const string SetDefaultPredefinedAnimation = "SetDefaultPredefinedAnimation";
        public const string ApplySettings = "ApplySettings";
        public const string RestoreDefaults = "RestoreDefaults";
        /// <summary>
        /// The misspelling "Predifined" is part of the wire name and must match on both sides.
        /// </summary>
        public const string PlayCustomizedPredifinedAnimation = "PlayCustomizedPredifinedAnimation";
        public const string StartAnimation = "StartAnimation";
        public const string StopAnimation = "StopAnimation";
        public const string ActivateProfile = "ActivateProfile";
        public const string SaveProfile = "SaveProfile";
        public const string GetMaxNumberOfProfiles = "GetMaxNumberOfProfiles";
        public const string GetProfiles = "GetProfiles";
    }
}
