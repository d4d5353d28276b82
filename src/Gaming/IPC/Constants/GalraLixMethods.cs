namespace Gaming.IPC.Constants
{
    /// <summary>
    /// This class defines the name of each method in the surfacing SDK Lighting Interface
    /// This file is required on both client and server.
    /// </summary>
    public static class GalraLixMethods
    {
        /// <summary>
        /// Each value is the exact method name sent over the GalraLix pipe; both sides must agree on
        /// it.
        /// </summary>
        public const string Initialize = "Initialize";
        public const string Release = "Release";
        public const string GetDevDescription = "GetDevDescription";
        public const string GetNumLights = "GetNumLights";
        public const string GetLightData = "GetLightData";
        /// <summary>
        /// Same text as RenreRaMethods.GetLightingCapabilities minus the suffix; the two go over
        /// different pipes.
        /// </summary>
        public const string GetLightingCapabilities = "GetLightingCapabilities";
        public const string SetLightColor = "SetLightColor";
        public const string SetLightActionColor = "SetLightActionColor";
        public const string RestoreDefaultColors = "RestoreDefaultColors";
    }
}
