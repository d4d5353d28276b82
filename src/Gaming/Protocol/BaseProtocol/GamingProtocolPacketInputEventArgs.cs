/*
 * Event arguments that carry no data beyond the EventArgs base class.
 */
using System;
using UsbHidDeviceInterface;

namespace Gaming.Protocol.BaseProtocol
{
    public class GamingProtocolPacketInputEventArgs : EventArgs
    {
        public GamingProtocolPacketInputEventArgs() : base()
        {
        }
    }
}
