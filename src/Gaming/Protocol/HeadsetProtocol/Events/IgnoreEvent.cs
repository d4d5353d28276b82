/*
 * Claims STM8 command replies on the event path, so they produce an Ignore event with no data.
 */
using Gaming.Protocol.BaseProtocol;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class IgnoreEvent : IGamingCommandEvent
    {
        public byte ReportId { get { return ReportIds.Stm8Command; } }

        public object Deserialize(byte[] bytes)
        {
            return null;
        }

        public bool Match(byte[] bytes)
        {
            return bytes[0] == ReportId;
        }
    }
}
