/*
 * Contract for the protocol layer over a USB HID device. SetHidDevice attaches a device and
 * RemoveHidDevice detaches it. Get and set commands, with an optional retry flag, return their
 * results, and events arrive through GamingEventReceived.
 */
using System;
using UsbHidDeviceInterface;


namespace Gaming.Protocol.BaseProtocol
{

    public interface IGamingProtocol : IDisposable
    {
        event EventHandler<GamingEventReceivedEventArgs> GamingEventReceived;

        IGetProtocolResult SendGamingGetCommand(IGamingGetCommand command, bool retry);
        ISetProtocolResult SendGamingSetCommand(IGamingSetCommand command, bool retry);
        ISetProtocolResult SendGamingSetIngameCommand(IGamingSetCommand command);
        IUsbHidDevice Device { get; }

        void SetHidDevice(IUsbHidDevice hidDevice);
        void RemoveHidDevice();
    }
}
