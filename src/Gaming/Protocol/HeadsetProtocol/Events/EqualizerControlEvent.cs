/*
 * Reads equalizer control reports by casting byte 1 straight to EqualizerControl, so values the
 * enum lacks are not rejected.
 */
using Gaming.API.Shared;
using Gaming.Protocol.BaseProtocol;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class EqualizerControlEvent : IGamingCommandEvent
    {
        public byte ReportId { get { return ReportIds.EqualizerControl; } }

        public object Deserialize(byte[] bytes)
        {
            var control = bytes[1];
            return (EqualizerControl)control;
        }

        public bool Match(byte[] bytes)
        {
            return bytes[0] == ReportId;
        }
    }
}
