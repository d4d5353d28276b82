/*
 * Queries the link status with a two-byte request and returns the LinkStatus parsed by
 * LinkStatusCommandEvent. RequestReplug in the Avnera base queues this command for resending.
 */
using Gaming.Protocol.HeadsetProtocol.Events;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetLinkStatusCommand : BaseAvneraGamingGetCommand
    {
        LinkStatusCommandEvent linkStatusCommandEvent;

        public GetLinkStatusCommand():base(ReportIds.LinkStatus, new Guid("b798f411-0cb3-4008-9196-23e8886c66d1"))
        {
            linkStatusCommandEvent = new LinkStatusCommandEvent();
            // Sets OverrideAllChecks, which no other command shown does.
            OverrideAllChecks = true;
        }

        public override byte[] Serialize()
        {
            byte reportIdForHeadset = 0x00;
            return new byte[]
            {
                ReportId,
                reportIdForHeadset
            };
        }

        public override object Deserialize(byte[] bytes)
        {
            return linkStatusCommandEvent.Deserialize(bytes);
        }

        public override bool Match(byte[] bytes)
        {
            return linkStatusCommandEvent.Match(bytes);
        }
    }
}
