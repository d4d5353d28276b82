/*
 * Turns headset-state queries into named request messages sent through an IApiClient, and turns
 * named events coming back from that client into typed events. The constructor subscribes to the
 * client's EventReceived, and Dispose removes only that subscription, leaving the client itself
 * undisposed. Each getter sends one request and returns the reply read as the expected type. Event
 * payloads are checked with HasData before GetData, so an event with a known name but a different
 * payload type is dropped without any event being raised.
 */
using Gaming.API.Shared;
using Gaming.IPC.Message;
using Gaming.IPC.Shared;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.API.HeadsetState
{
    internal class HeadsetStatePipeClient : IHeadsetState, IDisposable
    {
        private readonly IApiClient client;

        public HeadsetStatePipeClient(IApiClient client)
        {
            this.client = client;
            client.EventReceived += OnEventReceived;
        }

        /// <summary>
        /// Matches the event name against four fixed strings and ignores every other name.
        /// Subscribers run inside the try, so their exceptions are caught here too.
        /// </summary>
        private void OnEventReceived(object o, EventReceivedEventArgs eventReceivedEventArgs)
        {
            try
            {
                if (eventReceivedEventArgs.EventName == "HeadsetBatteryLow" && eventReceivedEventArgs.HasData<HeadsetBatteryStatus>())
                {
                    var headsetBatteryStatus = eventReceivedEventArgs.GetData<HeadsetBatteryStatus>();
                    // The event carries a full HeadsetBatteryStatus, but only its Level is passed
                    // on.
                    HeadsetBatteryLow?.Invoke(this, new HeadsetBatteryLowEventArgs(headsetBatteryStatus.Level));
                }
                else if (eventReceivedEventArgs.EventName == "BatteryStateChanged")
                {
                    if (eventReceivedEventArgs.HasData<HeadsetBatteryStatus>())
                    {
                        var headsetBatteryStatus = eventReceivedEventArgs.GetData<HeadsetBatteryStatus>();
                        // Unlike the low-battery case, the whole status object is forwarded.
                        HeadsetBatteryStateChanged?.Invoke(this, new HeadsetBatteryStateChangedEventArgs(headsetBatteryStatus));
                    }
                }
                else if (eventReceivedEventArgs.EventName == "HeadsetPresenceChanged")
                {
                    if (eventReceivedEventArgs.HasData<HeadsetPresence>())
                    {
                        var headsetPresence = eventReceivedEventArgs.GetData<HeadsetPresence>();
                        HeadsetPresenceChanged?.Invoke(this, new HeadsetPresenceChangedEventArgs(headsetPresence));
                    }
                }
                else if (eventReceivedEventArgs.EventName == "DonglePresenceChanged" && eventReceivedEventArgs.HasData<DonglePresence>())
                {
                    var donglePresence = eventReceivedEventArgs.GetData<DonglePresence>();
                    DonglePresenceChanged?.Invoke(this, new DonglePresenceChangedEventArgs(donglePresence));
                } 
            }
            catch (Exception e)
            {
                // Any exception, whether from reading the payload or from a subscriber, is logged
                // and swallowed so it does not propagate back into the client that raised
                // EventReceived.
                logger.Error(e, "Ignoring error");
            }
        }

        private static NLog.Logger logger = NLog.LogManager.GetLogger("HeadsetStatePipeClient");

        public IDeviceDescription GetDeviceDescription()
        {
            var message = new RequestMessage("GetDeviceDescription");
            return client.SendMessage<IDeviceDescription>(message);
        }

        public HeadsetBatteryStatus GetHeadsetBatteryState()
        {
            var message = new RequestMessage("GetBatteryState");
            // The request name "GetBatteryState" differs from the method name, so request strings
            // cannot be derived from method names.
            return client.SendMessage<HeadsetBatteryStatus>(message);
        }

        public Version GetHeadsetFwVersion()
        {
            var message = new RequestMessage("GetHeadsetFwVersion");
            // Version replies are read as FwVersion and converted with ToVersion. The API, dongle
            // and LED engine getters below follow the same pattern with their own request names.
            return client.SendMessage<FwVersion>(message).ToVersion();
        }

        public Version GetApiVersion()
        {
            var message = new RequestMessage("GetApiVersion");
            return client.SendMessage<FwVersion>(message).ToVersion();
        }

        public Version GetDongleFwVersion()
        {
            var message = new RequestMessage("GetDongleFwVersion");
            return client.SendMessage<FwVersion>(message).ToVersion();
        }

        public Version GetLedEngineFwVersion()
        {
            var message = new RequestMessage("GetLedEngineFwVersion");
            return client.SendMessage<FwVersion>(message).ToVersion();
        }

        public DonglePresence GetDonglePresence()
        {
            var message = new RequestMessage("GetDonglePresence");
            return client.SendMessage<DonglePresence>(message);
        }

        public HeadsetPresence GetHeadsetPresence()
        {
            var message = new RequestMessage("GetHeadsetPresence");
            return client.SendMessage<HeadsetPresence>(message);
        }

        public event EventHandler<HeadsetPresenceChangedEventArgs> HeadsetPresenceChanged;
        public event EventHandler<HeadsetBatteryLowEventArgs> HeadsetBatteryLow;
        public event EventHandler<HeadsetBatteryStateChangedEventArgs> HeadsetBatteryStateChanged;
        public event EventHandler<DonglePresenceChangedEventArgs> DonglePresenceChanged;

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            // The client field is readonly and set only in the constructor, so this check only
            // skips unsubscribing when null was passed in.
            if (!(client is null))
                client.EventReceived -= OnEventReceived;
        }
    }
}
