/*
 * Exposes game-settings commands to pipe clients: each method tagged with ServerControllerMethod
 * reads or writes the shared system state and wraps the outcome in a CommandResult. The
 * constructor subscribes to the system state's game-state event, and each change is pushed to
 * clients as a "GameStateChanged" message through RaiseEventDelegate. Dispose removes that
 * subscription.
 */
using System;

using Gaming.Controllers.Shared;
using Gaming.Controllers.Utils;
using Gaming.Device.Devices;
using Gaming.IPC.Shared;
using Gaming.Controllers;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.BaseProtocol;
using Gaming.IPC.Message;
using Gaming.API.GameSettings;

namespace Gaming.Controllers.GameSettingsController
{
    public class GameSettingsPipeServerController : IGameSettingsController, IGamingCommunication, IDisposable
    {
        private IGamingSystemInformation gamingSystemInformation;
        public Action<string, MessageDatas> RaiseEventDelegate { get; set; }
        public IGamingProtocol Protocol { get; private set; }
        public IGamingDevice Device { get; private set; }
        public ISystemState SystemState { get; private set; }

        public GameSettingsPipeServerController(IGamingProtocol protocol, ISystemState systemState, IGamingSystemInformation gamingSystemInformation)
        {
            this.gamingSystemInformation = gamingSystemInformation;
            this.Protocol = protocol;
            this.SystemState = systemState;

            // This subscription is paired with the removal in Dispose; skipping Dispose leaves the
            // state object holding this controller and still forwarding events.
            SystemState.GalraLixGameStateChanged += OnGalraLixGameStateChanged;
        }

        private void OnGalraLixGameStateChanged(object sender, GalraLixGameStateChangedEventArgs galraLixGameStateChangedEventArgs)
        {
            MessageDatas messageDatas = new MessageDatas();
            messageDatas.Add(galraLixGameStateChangedEventArgs.GameState);
            // If no delegate has been assigned yet, the change is dropped, not queued; the message
            // carries one value, the new game state.
            RaiseEventDelegate?.Invoke("GameStateChanged", messageDatas);
        }

        public void SetDevice(IGamingDevice device)
        {
            this.Device = device;
        }

        public void RemoveDevice()
        {
            this.Device = null;
        }

        [ServerControllerMethod("SetGameEventsEnabled")]
        public CommandResult SetGameEventsEnabled(bool enabled)
        {
            // Writes straight into the shared system state, so every reader of
            // IsIngameLightingEnabled sees the change; success carries no payload.
            SystemState.IsIngameLightingEnabled = enabled;
            return CommandResult.CreateSuccess(null);
        }

        [ServerControllerMethod("GetGameEventsEnabled")]
        public CommandResult GetGameEventsEnabled()
        {
            return CommandResult.CreateSuccess(SystemState.IsIngameLightingEnabled);
        }

        [ServerControllerMethod("GetGalraLixGameState")]
        public CommandResult GetGalraLixGameState()
        {
            // Returns the state value as currently held, whether or not any change event has fired
            // yet.
            return CommandResult.CreateSuccess(SystemState.GalraLixGameState);
        }

        /// <summary>
        /// Clients call this as "GetIsGalraLixSystem"; renaming the method alone does not change the
        /// pipe contract, but editing the attribute string does.
        /// </summary>
        [ServerControllerMethod("GetIsGalraLixSystem")]
        public CommandResult GetGalraLixState()
        {
            // The value comes from the system-information object passed to the constructor, not
            // from SystemState.
            return CommandResult.CreateSuccess(gamingSystemInformation.IsCyberelSystem);
        }

        public void Dispose()
        {
            SystemState.GalraLixGameStateChanged -= OnGalraLixGameStateChanged;
        }
    }
}
