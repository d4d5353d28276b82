/*
 * Queries the microphone state report and returns only its gain. The request is the same three
 * bytes as the mute-only and full-state queries, [MicrophoneState, 0, 0]. Replies are parsed by
 * HeadsetMicCommandEvent, so all three commands match the same replies.
 */
using Gaming.Protocol.HeadsetProtocol.Events;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetHeadsetMicGainCommand : BaseAvneraGamingGetCommand
    {
        HeadsetMicCommandEvent headsetMicCommandEvent;
        public GetHeadsetMicGainCommand(): base(ReportIds.MicrophoneState, new Guid("d748b1d4-37f2-4f51-840b-c04013b953fb"))
        {
            headsetMicCommandEvent = new HeadsetMicCommandEvent();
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
            // The gain is already signed by the event; e.g. a reply byte of 0xF6 comes back as
            // -10.
            return ((MicState)headsetMicCommandEvent.Deserialize(bytes)).Gain;
        }

        public override bool Match(byte[] bytes)
        {
            return headsetMicCommandEvent.Match(bytes);
        }
    }
}
