/*
 * Parses the link status reply into a LinkStatus value. Match looks only at byte 0. Deserialize
 * reads six bytes and uses the link mask only when bytes 0, 1 and 5 carry the expected report id,
 * subcommand and command code; otherwise it returns Invalid.
 */
using Gaming.Protocol.HeadsetProtocol.Commands;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class LinkStatusCommandEvent : IHeadsetCommandEvent
    {
        public bool Match(byte[] bytes)
        {
            // There is no length check, so an empty array throws.
            if (bytes[0] == ReportIds.LinkStatus)
            {
                return true;
            }

            return false;
        }

        public object Deserialize(byte[] bytes)
        {
            var reportIdForLinkStatus = bytes[0];
            var reportIdForMicState = bytes[1];
            var receiveSignalStrength = bytes[2];
            var standbyPowerStartup = bytes[3];
            var linkMask = bytes[4];
            var linkType = bytes[5];

            LinkStatus linkStatus = LinkStatus.Invalid;

            if (reportIdForLinkStatus == ReportIds.LinkStatus
            && reportIdForMicState == GeneralSubCommands.LinkStatus
            && linkType == CommandCodes.LinkStatus)
            {                
                // Cast without a range check; e.g. 0x01 gives LinkActive, and values above 0x0D
                // have no name.
                linkStatus = (LinkStatus)linkMask;
            }

            return linkStatus;
        }
    }
}
