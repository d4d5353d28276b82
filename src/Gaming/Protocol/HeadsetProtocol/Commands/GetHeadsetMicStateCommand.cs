/*
 * Queries the microphone state report and returns the whole MicState built by
 * HeadsetMicCommandEvent: mute state, signed gain, two status bytes and the request type.
 */
using Gaming.Protocol.HeadsetProtocol.Events;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetHeadsetMicStateCommand : BaseAvneraGamingGetCommand
    {
        
        HeadsetMicCommandEvent headsetMicrophoneCommandEvent;

        public GetHeadsetMicStateCommand(): base(ReportIds.MicrophoneState, new Guid("3fff8a13-992e-43ca-bc52-252a055bc9e0"))
        {
            headsetMicrophoneCommandEvent = new HeadsetMicCommandEvent();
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
            // The event reads up to index 8, so a reply must have at least 9 bytes, more than its
            // Match checks, or indexing throws.
            return headsetMicrophoneCommandEvent.Deserialize(bytes);
        }

        public override bool Match(byte[] bytes)
        {
            return headsetMicrophoneCommandEvent.Match(bytes);
        }
    }
}
