/*
 * Presents the IGamingProtocol interface while routing every send through an ICommandQueue, so
 * set, get and in-game commands are queued rather than sent directly. Device attachment, removal
 * and the Device property go straight to the wrapped protocol. The wrapped protocol's
 * GamingEventReceived events are re-raised with this object as the sender. Dispose only detaches
 * that event handler; it does not dispose the wrapped protocol or the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Logger = NLog.Logger;
using LogManager = NLog.LogManager;
using Gaming.Protocol.BaseProtocol;
using UsbHidDeviceInterface;

namespace Gaming.Protocol.HidGamingProtocol
{
    public class FlowControlledGamingProtocol : IGamingProtocol, IDisposable
    {
        private readonly IGamingProtocol protocol;
        private bool ignoreLimit;
        private static Logger communicationLogger = LogManager.GetLogger("Communication");

        private readonly ICommandQueue commandQueue;

        [ExcludeFromCodeCoverage]
        public int ResponseTimeout { get; set; }
        
        public FlowControlledGamingProtocol(IGamingProtocol protocol, ICommandQueue commandQueue)
        {
            this.protocol = protocol;
            this.commandQueue = commandQueue;
            // Subscribed for the object's lifetime; Dispose removes the handler so that the
            // wrapped protocol no longer references this instance through it.
            protocol.GamingEventReceived += OnGamingEventReceived;
        }

        private void OnGamingEventReceived(object sender, GamingEventReceivedEventArgs gamingEventReceivedEventArgs)
        {
            // The null-conditional invoke drops events when no one has subscribed.
            GamingEventReceived?.Invoke(this, gamingEventReceivedEventArgs);
        }

        public event EventHandler<GamingEventReceivedEventArgs> GamingEventReceived;

        public ISetProtocolResult SendGamingSetCommand(IGamingSetCommand command, bool retry)
        {
            return commandQueue.RunSetCommandOnQueue(command, retry);
        }

        public IGetProtocolResult SendGamingGetCommand(IGamingGetCommand command, bool retry)
        {
            return commandQueue.RunGetCommandOnQueue(command, retry);
        }

        public ISetProtocolResult SendGamingSetIngameCommand(IGamingSetCommand command)
        {
            return commandQueue.RunInGameCommandOnQueue(command);
        }

        /// <summary>
        /// Device changes bypass the queue, so they take effect even while queued commands are
        /// still waiting.
        /// </summary>
        public void SetHidDevice(IUsbHidDevice hidDevice)
        {
            protocol.SetHidDevice(hidDevice);
        }

        public void RemoveHidDevice()
        {
            protocol.RemoveHidDevice();
        }

        [ExcludeFromCodeCoverage]
        public IUsbHidDevice Device => protocol.Device;

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            protocol.GamingEventReceived -= OnGamingEventReceived;
        }
    }
}
