/*
 * Host-side protocol failures; NoDevice and TimeOut are aliases, so FlowControlTimeout follows as
 * 3.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public enum ProtocolErrorCode
    {
        None = 0,
        NoUsbDeviceConnected,
        ReplyTimeout,
        NoDevice = NoUsbDeviceConnected,
        TimeOut = ReplyTimeout,
        FlowControlTimeout
    }
}
