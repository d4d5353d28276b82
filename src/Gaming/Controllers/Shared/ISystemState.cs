using Gaming.API.GameSettings;
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using System;

namespace Gaming.Controllers.Shared
{
    /// <seealso cref="Gaming.Protocol.HeadsetProtocol.IDeviceState" />
    public interface ISystemState : IDeviceState
    {
        /// <summary>
        /// Triggered when the headset presence changes.
        /// </summary>
        event EventHandler<HeadsetPresenceChangedEventArgs> HeadsetPresenceChanged;

        /// <summary>
        /// Triggered when the Dongle presence changes.
        /// </summary>
        event EventHandler<DonglePresenceChangedEventArgs> DonglePresenceChanged;

        /// <summary>
        /// Whether lighting is driven by game events.
        /// </summary>
        bool IsIngameLightingEnabled { get; set; }

        /// <summary>
        /// Raised when GalraLixGameState changes.
        /// </summary>
        event EventHandler<GalraLixGameStateChangedEventArgs> GalraLixGameStateChanged;

        /// <summary>
        /// Current lighting state as set by the running game.
        /// </summary>
        GalraLixGameState GalraLixGameState { get; set; }

        /// <summary>
        /// Wheter equalizer is enabled and the values of the equalization.
        /// </summary>
        EqualizerControl EqualizerControl { get; set; }

        /// <summary>
        /// The intial internal PipeServer values fetched via the Protocol
        /// </summary>
        IInitialValues InitialValues { get; }

        /// <summary>
        /// Set when the initial values are done
        /// </summary>
        event EventHandler InitializationDone;

        /// <summary>
        /// Restores the default.
        /// </summary>
        event EventHandler RestoreDefault;

        /// <summary>
        /// Triggered on reconnect.
        /// </summary>
        event EventHandler Reconnect;

        /// <summary>
        /// Sets the state of the link.
        /// </summary>
        /// <param name="linkStatus">The link status.</param>
        void SetLinkStatus(LinkStatus linkStatus);

        /// <summary>
        /// Sets the state of the dongle.
        /// </summary>
        /// <param name="donglePresence">The dongle presence.</param>
        void SetDonglePresence(DonglePresence donglePresence);

        /// <summary>
        /// Sets the state of the headset.
        /// </summary>
        /// <param name="headsetPresence">The headset presence.</param>
        void SetHeadsetPresence(HeadsetPresence headsetPresence);

        /// <summary>
        /// Sets the state of the battery.
        /// </summary>
        /// <param name="batteryStatus">The battery status.</param>
        void SetBatteryStatus(BatteryStatus batteryStatus);

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        HeadsetSettings Settings { get; }

        /// <summary>
        /// Sets whether the headset HidDevice exist.
        /// </summary>
        /// <param name="hasHidDevice">if set to <c>true</c> [has hid device].</param>
        void SetHasHidDevice(bool hasHidDevice);

        /// <summary>
        /// Sets whether the headset Device exist.
        /// </summary>
        /// <param name="hasDevice">if set to <c>true</c> [has device].</param>
        void SetHasGamingDevice(bool hasDevice);

        /// <summary>
        /// Gets or sets the has link lock.
        /// </summary>
        /// <value>
        /// The has link lock.
        /// </value>
        object HasLinkLock { get; }

        /// <summary>
        /// Gets or sets the initialization action for link to headset.
        /// </summary>
        /// <value>
        /// The headset link initialization action.
        /// </value>
        Action HeadsetLinkInitialization { get; set; }
       
        /// <summary>
        /// Sets the default.
        /// </summary>
        void SetDefault();

        /// <summary>
        /// Saves the state.
        /// </summary>
        void SaveState();

        /// <summary>
        /// Restores the state.
        /// </summary>
        /// <returns></returns>
        bool RestoreState();
    }
}
