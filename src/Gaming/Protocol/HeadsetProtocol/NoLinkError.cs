/*
 * Reply patterns for Avnera error reports. Each requires the error report id at byte 0 and one
 * specific code at byte 1.
 */
using Gaming.Protocol.BaseProtocol;

namespace Gaming.Protocol.HeadsetProtocol
{
    public class NoLinkError : AvneraCommandReply
    {
        public NoLinkError() : base(AvneraErrorCode.NoLink)
        {
            Add(0, ReportIds.AvneraError);
            Add(1, 0xff);
        }
    }

    public class BusyError : AvneraCommandReply
    {
        public BusyError() : base(AvneraErrorCode.Busy)
        {
            Add(0, ReportIds.AvneraError);
            Add(1, 0xfb);
        }
    }
}
