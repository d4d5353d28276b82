/*
 * Contract for objects that expose a single HID report id byte.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public interface IReportId
    {
        byte ReportId { get; }
    }
}
