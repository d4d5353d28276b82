using Gaming.API.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using Gaming.IPC.Constants;
using Gaming.IPC.PipeClient;
using Gaming.IPC.Shared;

namespace Gaming.API.HeadsetState
{
    /// <summary>
    /// HeadsetState api
    /// </summary>
    public interface IHeadsetState
    {
        /// <summary>
        /// Get description of the device
        /// </summary>
        IDeviceDescription GetDeviceDescription();

        /// <summary>
        /// Triggers if the Presence of Headset change
        /// </summary>
        event EventHandler<HeadsetPresenceChangedEventArgs> HeadsetPresenceChanged;

        /// <summary>
        /// Get current Battery  State
        /// </summary>
        HeadsetBatteryStatus GetHeadsetBatteryState();

        /// <summary>
        /// Triggers if the Headset Battery gets low
        /// </summary>
        event EventHandler<HeadsetBatteryLowEventArgs> HeadsetBatteryLow;

        /// <summary>
        /// Triggers if the Battery status chnages
        /// </summary>
        event EventHandler<HeadsetBatteryStateChangedEventArgs> HeadsetBatteryStateChanged;

        /// <summary>
        /// Get the Version of the Headset Firmware
        ///
        /// Availability: Firmware >= v0.5.17
        /// </summary>
        Version GetHeadsetFwVersion();

        /// <summary>
        /// Get the Version of the Api Library
        ///
        /// Availability: Firmware >= v0.5.17
        /// </summary>
        Version GetApiVersion();

        /// <summary>
        /// Get the Version of the Dongle Firmware
        ///
        /// Availability: Firmware >= v0.5.18
        /// </summary>
        Version GetDongleFwVersion();

        /// <summary>
        /// Get the Version of the LedEngine Firmware
        /// 
        /// Availability: Firmware >= v0.5.18
        /// </summary>
        Version GetLedEngineFwVersion();

        /// <summary>
        /// Get the Presence of the Dongle (Connected vs. Disconnected)
        /// 
        /// Availability: Firmware >= v0.5.18
        /// </summary>
        DonglePresence GetDonglePresence();

        /// <summary>
        /// Get the Presence of the Headset (Connected vs. Disconnected)
        /// 
        /// Availability: Firmware >= v0.5.18
        /// </summary>
        HeadsetPresence GetHeadsetPresence();

        /// <summary>
        /// Triggers if the Presence of the Dongle change
        /// 
        /// Availability: Firmware >= v0.5.18
        /// </summary>
        event EventHandler<DonglePresenceChangedEventArgs> DonglePresenceChanged;
    }

    /// <summary>
    /// Headset State implementation this contains all commands supported by the api
    /// </summary>
    public class HeadsetState : IHeadsetState, IDisposable
    {
        /// <summary>
        /// Inner pipe client; its events are re-raised below with this object as sender so
        /// subscribers never see the internal type.
        /// </summary>
        private IHeadsetState api;
        /// <summary>
        /// Kept to dispose it later, because the inner pipe client's Dispose only unsubscribes and
        /// does not release the connection.
        /// </summary>
        private IApiClient apiClient;

        /// <summary>
        /// Triggers if the Presence of Headset change
        /// </summary>
        public event EventHandler<HeadsetPresenceChangedEventArgs> HeadsetPresenceChanged;
        /// <summary>
        /// Triggers if the headset goes into LowBatteryState
        /// </summary>
        public event EventHandler<HeadsetBatteryLowEventArgs>      HeadsetBatteryLow;
        /// <summary>
        /// Triggers if the Presence of the Dongle change
        /// </summary>
        public event EventHandler<DonglePresenceChangedEventArgs>  DonglePresenceChanged;
        /// <summary>
        /// Triggers if the Battery status of the Headset chnages
        /// </summary>
        public event EventHandler<HeadsetBatteryStateChangedEventArgs> HeadsetBatteryStateChanged;

        /// <summary>
        /// The default constructor builds a pipe connection, so this path is left out of coverage;
        /// tests pass their own IApiClient instead.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public HeadsetState() : this(
                new PipeClientMessages(PipeNames.HeadsetState, true)
        )
        { }

        /// <summary>
        /// Serialises every request so that only one call at a time goes through the shared client.
        /// Events are not taken under this lock.
        /// </summary>
        private object apiLock = new object();

        /// <summary>
        /// Any IApiClient can be injected; this object then owns it and disposes it in Dispose.
        /// </summary>
        public HeadsetState(IApiClient apiClient)
        {
            this.apiClient = apiClient;
            api = new HeadsetStatePipeClient(apiClient);
            // Handlers are attached once here and removed in Dispose; attaching them again
            // elsewhere would raise each event twice.
            api.HeadsetBatteryLow += OnHeadsetBatteryLow;
            api.DonglePresenceChanged += OnDonglePresenceChanged;
            api.HeadsetPresenceChanged += OnHeadsetPresenceChanged;
            api.HeadsetBatteryStateChanged += OnHeadsetBatteryStateChanged;
        }

        private void OnHeadsetBatteryStateChanged(object sender, HeadsetBatteryStateChangedEventArgs headsetBatteryStatusChangedEventArgs)
        {
            // A new args object is built from the inner one, so subscribers are not handed the
            // same instance that came from the pipe client.
            HeadsetBatteryStateChanged?.Invoke(
                this,
                new HeadsetBatteryStateChangedEventArgs(
                    headsetBatteryStatusChangedEventArgs.BatteryState)
            );
        }

        private void OnHeadsetPresenceChanged(object sender, HeadsetPresenceChangedEventArgs headsetPresenceChangedEventArgs)
        {
            HeadsetPresenceChanged?.Invoke(
                this,
                new HeadsetPresenceChangedEventArgs(
                    headsetPresenceChangedEventArgs.Pressence)
            );
        }

        private void OnDonglePresenceChanged(object o, DonglePresenceChangedEventArgs donglePresenceChangedEventArgs)
        {
            DonglePresenceChanged?.Invoke(
                this,
                new DonglePresenceChangedEventArgs(
                    donglePresenceChangedEventArgs.Pressence)
            );
        }

        /// <summary>
        /// Only the battery level is carried across; the low-battery args hold nothing else.
        /// </summary>
        private void OnHeadsetBatteryLow(object o, HeadsetBatteryLowEventArgs headsetBatteryLowEventArgs)
        {
            HeadsetBatteryLow?.Invoke(this, new HeadsetBatteryLowEventArgs(
                headsetBatteryLowEventArgs.BatteryLevel));
        }

        /// <summary>
        /// Get description of the device
        /// </summary>
        public IDeviceDescription GetDeviceDescription()
        {
            // A caller blocked on a slow reply holds the lock, so other getters wait behind it
            // until SendMessage returns or throws.
            lock(apiLock)
                return api.GetDeviceDescription();
        }

        /// <summary>
        /// Get the Headset Battery State
        /// </summary>
        public HeadsetBatteryStatus GetHeadsetBatteryState()
        {
            lock (apiLock)
                return api.GetHeadsetBatteryState();
        }

        /// <summary>
        /// Get the Version of the Headset Firmware
        ///
        /// Availability: Firmware >= v0.5.17
        /// </summary>
        public Version GetHeadsetFwVersion()
        {
            lock (apiLock)
                return api.GetHeadsetFwVersion();
        }

        /// <summary>
        /// Get the Version of the Api Library
        ///
        /// Availability: Firmware >= v0.5.17
        /// </summary>
        public Version GetApiVersion()
        {
            lock (apiLock)
                return api.GetApiVersion();
        }

        /// <summary>
        /// Get the Version of the Dongle Firmware
        ///
        /// Availability: Firmware >= v0.5.18
        /// </summary>
        public Version GetDongleFwVersion()
        {
            lock (apiLock)
                return api.GetDongleFwVersion();
        }

        /// <summary>
        /// Get the Version of the LedEngine Firmware
        ///
        /// Availability: Firmware >= v0.5.18
        /// </summary>
        public Version GetLedEngineFwVersion()
        {
            lock (apiLock)
                return api.GetLedEngineFwVersion();
        }

        /// <summary>
        /// Get the Dongle Presence
        ///
        /// Availability: Api Version >= v0.5.18
        /// </summary>
        public DonglePresence GetDonglePresence()
        {
            lock (apiLock)
                return api.GetDonglePresence();
        }

        /// <summary>
        /// Get the Headset Presence
        ///
        /// Availability: Api Version >= v0.5.18
        /// </summary>
        public HeadsetPresence GetHeadsetPresence()
        {
            lock (apiLock)
                return api.GetHeadsetPresence();
        }

        /// <summary>
        /// Handlers are removed first so that no event is forwarded while the client is being torn
        /// down. The inner pipe client is never disposed here, so its subscription on the client
        /// stays in place.
        /// </summary>
        public void Dispose()
        {
            api.HeadsetBatteryLow -= OnHeadsetBatteryLow;
            api.DonglePresenceChanged -= OnDonglePresenceChanged;
            api.HeadsetPresenceChanged -= OnHeadsetPresenceChanged;
            api.HeadsetBatteryStateChanged -= OnHeadsetBatteryStateChanged;
            apiClient?.Dispose();
        }
    }
}
