/*
 * Requests the master volume and chat mix status and returns only the master volume gain. Matching
 * and parsing go through a HeadsetMasterVolumeChatMixStatusCommandEvent, so this command accepts
 * exactly the replies that event accepts.
 */
using Gaming.Protocol.HeadsetProtocol.Events;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetHeadsetMasterVolumeCommand : BaseAvneraGamingGetCommand
    {
        HeadsetMasterVolumeChatMixStatusCommandEvent headsetMasterVolumeChatMixCommandEvent;

        public GetHeadsetMasterVolumeCommand(): base(ReportIds.MasterVolumeChatMixStatus, new Guid("b7d57fe1-3664-4d6b-8d68-a9c859e8032b"))
        {
            headsetMasterVolumeChatMixCommandEvent = new HeadsetMasterVolumeChatMixStatusCommandEvent();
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
            // Casts the event's result and returns MasterVolumeGain as a boxed int; the reset
            // constraint and both chat mix fields are dropped.
            return ((MasterVolumeChatMixStatus)headsetMasterVolumeChatMixCommandEvent.Deserialize(bytes)).MasterVolumeGain;
        }

        public override bool Match(byte[] bytes)
        {
            return headsetMasterVolumeChatMixCommandEvent.Match(bytes);
        }
    }
}
