/*
 * Queries the sidetone gain and returns byte 1 of the reply as a signed int.
 */
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetHeadsetSidetoneGainCommand : BaseAvneraGamingGetCommand
    {
        /// <summary>
        /// There is no Match override, so any reply whose first byte is SidetoneGain is accepted.
        /// </summary>
        public GetHeadsetSidetoneGainCommand(): base(ReportIds.SidetoneGain, new Guid("8569aa23-9700-427d-a6f6-91d048881a65"))
        {
        }

        public override byte[] Serialize()
        {
            byte requestType = 0x00;
            byte zero = 0x00;

            return new byte[]
            {
                ReportId,
                requestType,
                zero
            };
        }

        public override object Deserialize(byte[] bytes)
        {
            // Reinterprets the byte as signed; e.g. 0xFB gives -5. Needs at least 2 bytes.
            int gain = (sbyte)bytes[1];

            return gain;
        }
    }
}
