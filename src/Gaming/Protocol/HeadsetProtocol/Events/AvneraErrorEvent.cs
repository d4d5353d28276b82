/*
 * Reads Avnera error reports: byte 1 becomes an AvneraErrorCode, and undefined values map to
 * NotMapped through EnumHelper.
 */
using Gaming.Protocol.BaseProtocol;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class AvneraErrorEvent : IGamingCommandEvent
    {
        public byte ReportId { get { return ReportIds.AvneraError; } }

        public object Deserialize(byte[] bytes)
        {
            return EnumHelper.GetEnumFromValue(bytes[1], AvneraErrorCode.NotMapped);
        }

        public bool Match(byte[] bytes)
        {
            return bytes[0] == ReportId;
        }
    }
}
