/*
 * Sets microphone gain with a three-byte MicrophoneState report using request type 1, without
 * awaiting a reply.
 */
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetHeadsetMicGainCommand : BaseAvneraGamingSetCommand
    {
        public int MicGain { get; set; }


        public SetHeadsetMicGainCommand(int microphoneGain): base(ReportIds.MicrophoneState, new Guid("1b2f8ebd-3efc-4276-9911-144480541e43"))
        {
            MicGain = microphoneGain;
        }

        public override byte[] Serialize()
        {
            byte requestType = 0x01;
            // Keeps the low 8 bits, so -10 goes out as 0xF6, which the mic state parsing reads
            // back as -10.
            byte gain = (byte)MicGain;
            return new byte[]
            {
                ReportId,
                requestType,
                gain,
            };
        }
    }
}
