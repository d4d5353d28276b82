/*
 * Wraps another gaming protocol and forwards device calls and commands to it, while keeping a
 * shared system state in step with dongle presence and link status. Every event from the inner
 * protocol goes through OnGamingEventReceived, which records link status changes and NoLink
 * protocol errors before raising the event again to this wrapper's subscribers. SetHidDevice marks
 * the dongle found and connected, then asks the inner protocol once for the current link status.
 * Each send method returns the inner protocol's result unless its error code is NoLink; in that
 * case it returns the command's own result marked with a NoLink error and sets the link state to
 * NoLink. Dispose removes the handler from the inner protocol.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using Gaming.Controllers.Shared;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using NLog;
using UsbHidDeviceInterface;

namespace Gaming.Protocol.HidGamingProtocol
{
    public class StateHandledGamingProtocol : IGamingProtocol, IDisposable
    {
        private static Logger logger = LogManager.GetLogger("ProtocolStateHandling");
        private static Logger commandLogger = LogManager.GetLogger("Command");

        private IGamingProtocol protocol;
        private ISystemState systemState;

        public event EventHandler<GamingEventReceivedEventArgs> GamingEventReceived;

        public StateHandledGamingProtocol(IGamingProtocol protocol, ISystemState systemState)
        {
            this.protocol = protocol;

            this.systemState = systemState;
            // Dispose removes this subscription, so the wrapper stops getting inner events after
            // disposal.
            protocol.GamingEventReceived += OnGamingEventReceived;
        }

        private void OnGamingEventReceived(object sender, GamingEventReceivedEventArgs gamingEventReceivedEventArgs)
        {
            if (gamingEventReceivedEventArgs.GamingEvent.EventType == GamingEventType.LinkStatusChanged)
            {
                // Data is cast to LinkStatus without any check.
                var linkStatus = (LinkStatus) gamingEventReceivedEventArgs.GamingEvent.Data;
                HandleLinkStatusChange(linkStatus);
            }
            else if (gamingEventReceivedEventArgs.GamingEvent.EventType == GamingEventType.ProtocolError)
            {
                var protocolError = (AvneraErrorCode) gamingEventReceivedEventArgs.GamingEvent.Data;
                // Only the NoLink error changes state; other protocol errors are passed on without
                // any state change.
                if (protocolError == AvneraErrorCode.NoLink)
                {
                    HandleLinkStatusChange(LinkStatus.NoLink);
                }
            }

            // This is raised for every event type, after any state update, with this wrapper as
            // the sender.
            GamingEventReceived?.Invoke(this, gamingEventReceivedEventArgs);
        }

        public void SetHidDevice(IUsbHidDevice hidDevice)
        {
            // The inner protocol gets the device first, so the link status query in
            // UpdateLinkState can be sent through it.
            protocol.SetHidDevice(hidDevice);
            systemState.SetDonglePresence(DonglePresence.Found);
            systemState.GalraLixGameState = GalraLixGameState.Connected;

            UpdateLinkState();
        }

        public void RemoveHidDevice()
        {
            systemState.SetDonglePresence(DonglePresence.NotFound);
            protocol.RemoveHidDevice();
        }

        [ExcludeFromCodeCoverage]
        public IUsbHidDevice Device => protocol.Device;

        [ExcludeFromCodeCoverage]
        private void UpdateLinkState()
        {
            try
            {
                logger.Trace("Updating Link State");

                // The query goes straight to the inner protocol rather than through this wrapper's
                // send methods.
                var commandResult = SendHelper.SendSystem<LinkStatus>(new GetLinkStatusCommand(), protocol);
                // A null Data leaves the recorded link status as it was and is only logged.
                if (commandResult.Data != null)
                {
                    var linkStatus = (LinkStatus)commandResult.Data;
                    HandleLinkStatusChange(linkStatus);

                    logger.Trace($"Updating Link State done ({linkStatus})");
                }
                else
                {
                    logger.Trace("Updating Link State failed");
                }
            }
            catch (Exception e)
            {
                logger.Info($"Initialize device failed ({e.Message})");
                // Any exception resets presence to NotFound, undoing what SetHidDevice set, while
                // GalraLixGameState stays Connected.
                systemState.SetDonglePresence(DonglePresence.NotFound);
            }
        }

        private void HandleLinkStatusChange(LinkStatus linkStatus)
        {
            logger.Info($"Link status changed ({linkStatus})");
            systemState.SetLinkStatus(linkStatus);
        }

        private IProtocolResult SetNoLinkError(IGamingCommand command)
        {
            logger.Info("Send failed no link");
            commandLogger.Trace($"#{command.Index} Send failed no link");

            systemState.SetLinkStatus(LinkStatus.NoLink);

            // The command's own result object is marked and returned in place of the inner result,
            // so it must implement ISetProtocolResult.
            var protocolResult = (ISetProtocolResult) command.ProtocolResult;
            protocolResult.SetError(SendError.NoLink);

            return protocolResult;
        }

        public IGetProtocolResult SendGamingGetCommand(IGamingGetCommand command, bool retry)
        {
            var result = protocol.SendGamingGetCommand(command, retry);

            // A NoLink code from the inner protocol sets the state to NoLink and returns the
            // command's own marked result.
            if (result.AvneraErrorCode == AvneraErrorCode.NoLink)
            {
                return (IGetProtocolResult) SetNoLinkError(command);
            }

            return result;
        }

        public ISetProtocolResult SendGamingSetCommand(IGamingSetCommand command, bool retry)
        {
            var result = protocol.SendGamingSetCommand(command, retry);

            if (result.AvneraErrorCode == AvneraErrorCode.NoLink)
            {
                return (ISetProtocolResult) SetNoLinkError(command);
            }

            return result;
        }

        public ISetProtocolResult SendGamingSetIngameCommand(IGamingSetCommand command)
        {
            var result = protocol.SendGamingSetIngameCommand(command);

            if (result.AvneraErrorCode == AvneraErrorCode.NoLink)
            {
                return (ISetProtocolResult) SetNoLinkError(command);
            }

            return result;
        }

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            // This matches the subscription made in the constructor.
            protocol.GamingEventReceived -= OnGamingEventReceived;
        }
    }
}
