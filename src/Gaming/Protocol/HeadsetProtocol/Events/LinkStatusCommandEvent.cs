/*
 * Parses link status reports by casting byte 1 to LinkStatus; values the enum does not define pass
 * through unchecked.
 */
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class LinkStatusCommandEvent : IGamingCommandEvent
    {
        public byte ReportId { get { return ReportIds.LinkStatus; } }

        public object Deserialize(byte[] bytes)
        {
            var status = bytes[1];

            return (LinkStatus)status;
        }

        public bool Match(byte[] bytes)
        {
            return bytes[0] == ReportId;
        }
    }
}
