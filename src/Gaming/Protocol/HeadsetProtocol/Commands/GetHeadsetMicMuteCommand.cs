/*
 * Queries the microphone state report and returns only whether it is muted. It shares its request
 * bytes and its reply parsing with the gain-only and full-state queries.
 */
using Gaming.Protocol.HeadsetProtocol.Events;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetHeadsetMicMuteCommand : BaseAvneraGamingGetCommand
    {
        HeadsetMicCommandEvent headsetMicrophoneCommandEvent;

        public GetHeadsetMicMuteCommand(): base(ReportIds.MicrophoneState, new Guid("6cc97dd6-4b56-45ec-97e7-d755ea5ccc11"))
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
            // MuteState is set only when the reply's state byte is the Muted or Unmuted value.
            // Otherwise it keeps whatever value MicState starts with.
            return ((MicState)headsetMicrophoneCommandEvent.Deserialize(bytes)).MuteState;
        }

        public override bool Match(byte[] bytes)
        {
            return headsetMicrophoneCommandEvent.Match(bytes);
        }
    }
}
