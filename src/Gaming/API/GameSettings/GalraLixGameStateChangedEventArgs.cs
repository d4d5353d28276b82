using System;
using Gaming.API.Shared.GalraLix;

namespace Gaming.API.GameSettings
{
    /// <summary>
    /// Carries the new game state when SystemState.GalraLixGameState changes.
    /// </summary>
    public class GalraLixGameStateChangedEventArgs : EventArgs
    {
        public GalraLixGameState GameState { get; private set; }

        public GalraLixGameStateChangedEventArgs(GalraLixGameState gameState)
        {
            GameState = gameState;
        }
    }
}
