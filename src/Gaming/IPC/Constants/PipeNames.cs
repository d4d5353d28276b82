namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     This file defines the Named pipe guids associated with each interfaces
    /// </summary>
    public static class PipeNames
    {
        /// <summary>
        /// Each GUID names the pipe for one interface; client and service must use the same value
        /// or they will not connect.
        /// </summary>
        public const string GalraLix = "30DC918E-E2D9-49A8-8B1D-F8BC1BE02D5E";
        /// <summary>
        /// GalraLix 2.0 uses its own pipe, apart from GalraLix, so the two method sets never share a
        /// channel.
        /// </summary>
        public const string RenreRa = "63721FDE-E1BE-46DE-AF06-8C29E61F3DEB";
        public const string GameSettings = "00C33AE4-7AAB-45DB-B4CA-8BAC2D8ACEE6";
        public const string HeadsetAudio = "B33AAFE5-71E2-49C6-8D71-24457B567500";
        public const string HeadsetControl = "46CC6C95-C4DA-4978-A8C7-9EE1ABFD243F";
        public const string HeadsetEqualizerNative = "D462D57E-1358-4D23-BBDB-68B8FACE4A8D";
        public const string HeadsetLighting = "AD027895-5181-4BBD-B685-CF05A7A96A62";
        public const string HeadsetState = "30420639-21A9-4CAB-9A55-ACC82BFF649E";
    }
}
