namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     Class to define all the server side interface method names
    /// </summary>
    public static class GameSettingsMethods
    {
        /// <summary>
        /// Wire names for the GameSettings pipe; a change must ship to client and service together.
        /// </summary>
        public const string SetGameEventsEnabled = "SetGameEventsEnabled";
        public const string GetGameEventsEnabled = "GetGameEventsEnabled";
        public const string GetGalraLixGameState = "GetGalraLixGameState";
        public const string GetIsGalraLixSystem = "GetIsGalraLixSystem";
    }
}
