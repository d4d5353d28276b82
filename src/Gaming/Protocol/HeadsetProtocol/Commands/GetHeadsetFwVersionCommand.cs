/*
 * Requests the headset firmware version on the FwVersion report shared with the dongle command;
 * selector 0x02 marks the headset. Unlike the dongle command, it does not set OverrideAllChecks.
 */
using Gaming.API.Shared;
using Gaming.Protocol.BaseProtocol;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetHeadsetFwVersionCommand : BaseAvneraGamingGetCommand
    {
        private byte headset = 0x02;

        public GetHeadsetFwVersionCommand() : base(ReportIds.FwVersion, new Guid("380ceb6c-2a24-41d6-9da9-6513dbc9c60f"))
        {

        }

        public override byte[] Serialize()
        {
            return new byte[] { ReportId, headset };
        }

        /// <summary>
        /// Uses the same layout as the dongle reply: bytes 2, 3 and 4 are major, minor and build.
        /// </summary>
        public override object Deserialize(byte[] bytes)
        {
            var major = bytes[2];
            var minor = bytes[3];
            var build = bytes[4];

            return new FwVersion(major, minor, build);
        }

        /// <summary>
        /// Replies that carry the dongle selector are rejected here.
        /// </summary>
        public override bool Match(byte[] data)
        {
            var reportId = data[0];
            var selector = data[1];

            return reportId == ReportId && selector == headset;
        }
    }
}
