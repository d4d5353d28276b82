/*
 * Sets sidetone gain with a three-byte SidetoneGain report using request type 1, without awaiting
 * a reply.
 */
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetHeadsetSidetoneGainCommand : BaseAvneraGamingSetCommand
    {
        public int Gain { get; set; }

        public SetHeadsetSidetoneGainCommand(int gain): base(ReportIds.SidetoneGain, new Guid("8f4650cd-ffb0-423d-9fcf-f9585902c349"))
        {
            Gain = gain;
        }

        public override byte[] Serialize()
        {
            byte requestType = 0x01;
            // Keeps the low 8 bits, so -5 becomes 0xFB, which GetHeadsetSidetoneGainCommand reads
            // back as -5.
            byte gain = (byte)Gain;
            return new byte[]
            {
                ReportId,
                requestType,
                gain,
            };
        }
    }
}
