/*
 * Receives headset events from the gaming protocol and forwards EQ button presses and
 * equalizer-control events to the Wrapper singleton, which the constructor also hands this
 * controller to. Requests to give the application or the headset control of the equalizer all pass
 * through SendSetEqualizerControl. That method records the value in the system state first, then
 * either sends it or, before the link is initialized, queues it in the initial values. Dispose
 * only detaches the protocol handler.
 */
using System;
using Gaming.API.Shared;
using Gaming.Controllers.Shared;
using Gaming.Device.Devices;
using Gaming.IPC.Constants;
using Gaming.IPC.RpcServer;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using Gaming.Protocol.HeadsetProtocol.Events;
using NLog;

namespace Gaming.Controllers.HeadsetEqualizerController
{
    /// <summary>
    /// Decides whether the application or the headset controls the equalizer, and tells remote
    /// clients when the headset's EQ button is pressed.
    /// </summary>
    public class HeadsetEqualizerController : IRpcServerController, IConnectionChanged, IDisposable, IGamingCommunication,
        IEqualizerControl, IHeadsetEqualizerCli
    {
        private static readonly Logger logger = LogManager.GetLogger("HeadsetEqualizerController");
        private Wrapper wrapper;

        public IGamingProtocol Protocol { get; private set; }
        public IGamingDevice Device { get; private set; }
        public ISystemState SystemState { get; private set; }
        public string Name { get; }
        public event EventHandler<bool> ConnectionChanged;

        public HeadsetEqualizerController(string name, IGamingProtocol protocol, ISystemState systemState)
        {
            // If protocol is null, the subscription below throws and is only logged, so the
            // controller is still built but never sees events.
            try
            {
                Name = name;
                Protocol = protocol;
                SystemState = systemState;

                // The null-conditional calls here and in the handler let the controller work
                // without a Wrapper instance; then nothing is forwarded.
                wrapper = Wrapper.getInstance();
                wrapper?.SetHeadsetEqualizer(this);

                Protocol.GamingEventReceived += OnProtocolOnGamingEventReceived;
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetEqualizerController ctor exception: {e.Message}.");
            }
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// The stored device is not used by the sends, which go through Protocol.
        /// </summary>
        public void SetDevice(IGamingDevice device)
        {
            Device = device;
        }

        public void RemoveDevice()
        {
            Device = null;
        }

        private void OnProtocolOnGamingEventReceived(object sender, GamingEventReceivedEventArgs gamingEventReceivedEventArgs)
        {
            try
            {
                var gamingEvent = gamingEventReceivedEventArgs.GamingEvent;
                // Only an Eq button whose Data is a ButtonState is forwarded, and the payload is
                // the EqState name, such as "PcEqUnlock"; Power presses are dropped.
                if (gamingEvent.EventType == GamingEventType.Button && gamingEvent.Data is ButtonState buttonState &&
                    buttonState.Button == ButtonType.Eq)
                {
                    wrapper?.RaiseEvent(HeadsetEqualizerEvents.EqButtonPressed, buttonState.EqState.ToString());
                }
                else if (gamingEvent.EventType == GamingEventType.EqualizerControl)
                {
                    // Forwarded under the same event name, with a null payload when the event has
                    // no data.
                    wrapper?.RaiseEvent(HeadsetEqualizerEvents.EqButtonPressed, gamingEvent.Data?.ToString());
                }
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetEqualizerController.OnProtocolOnGamingEventReceived exception: {e.Message}.");
            }
        }

        /// <summary>
        /// Keeps the value in the system state and sends it. A system send goes out before the
        /// link is initialized; any other send waits in the initial values until the link
        /// initialization sends it.
        /// </summary>
        public CommandResult SendSetEqualizerControl(EqualizerControl equalizerControl, bool isSystem)
        {
            try
            {
                logger.Info($"SendSetEqualizerControl {equalizerControl} (system {isSystem})");
                // Stored before any send, so the system state holds the value even when the send
                // is queued, fails or throws.
                SystemState.EqualizerControl = equalizerControl;

                if (isSystem)
                {
                    return SendHelper.SendSystem(new SetEqualizerControlCommand(equalizerControl), Protocol);
                }

                if (!SystemState.HasInitializedLink)
                {
                    // The caller gets success although nothing has reached the headset yet.
                    SystemState.InitialValues.SetQueue(ValueName.EqualizerControl, equalizerControl);
                    return CommandResult.CreateSuccess();
                }

                return SendHelper.Send(new SetEqualizerControlCommand(equalizerControl), Protocol);
            }
            catch (Exception e)
            {
                logger.Error($"HeadsetEqualizerController.SendSetEqualizerControl exception: {e.Message}.");
                // Errors come back as an Exception result instead of propagating to the caller.
                return CommandResult.CreateError(SendError.Exception);
            }
        }

        public void SetEqualizerApplicationHasControl()
        {
            SendSetEqualizerControl(EqualizerControl.ApplicationHasControl, false);
        }

        public void SetEqualizerHeadsetHasControl()
        {
            SendSetEqualizerControl(EqualizerControl.HeadsetHasControl, false);
        }

        /// <summary>
        /// Does the same as SetEqualizerApplicationHasControl; both drop the send result.
        /// </summary>
        public void SetApplicationHasControl()
        {
            SendSetEqualizerControl(EqualizerControl.ApplicationHasControl, false);
        }

        public void Log(string message)
        {
            logger.Info(message);
        }

        public void Dispose()
        {
            if (Protocol != null)
            {
                Protocol.GamingEventReceived -= OnProtocolOnGamingEventReceived;
            }
        }
    }
}
