/*
 * Requests the dongle firmware version on the FwVersion report, which the headset version command
 * shares; the selector byte tells the two replies apart.
 */
using Gaming.API.Shared;
using Gaming.Protocol.BaseProtocol;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetDongleFwVersionCommand : BaseAvneraGamingGetCommand
    {
        private byte dongle = 0x01;

        public GetDongleFwVersionCommand() : base(ReportIds.FwVersion, new Guid("c225763b-526c-4424-9fc5-c80818e05f96"))
        {
            // Lets this command go out whatever the device state checks say.
            OverrideAllChecks = true;
        }

        public override byte[] Serialize()
        {
            return new byte[] { ReportId, dongle };
        }

        /// <summary>
        /// Reply bytes 2 to 4 hold major, minor and build; for example, 3, 1, 12 gives FwVersion(3,
        /// 1, 12).
        /// </summary>
        public override object Deserialize(byte[] bytes)
        {
            var major = bytes[2];
            var minor = bytes[3];
            var build = bytes[4];

            return new FwVersion(major, minor, build);
        }

        public override bool Match(byte[] data)
        {
            var reportId = data[0];
            var selector = data[1];

            return reportId == ReportId && selector == dongle;
        }
    }
}
