namespace Gaming.IPC.Constants
{
    /// <summary>
    ///     Class to define all the server side events names
    /// </summary>
    public static class GameSettingsEvents
    {
        /// <summary>
        /// Event name raised by the service and matched by clients by exact string.
        /// </summary>
        public const string GameStateChanged = "GameStateChanged";
    }
}
