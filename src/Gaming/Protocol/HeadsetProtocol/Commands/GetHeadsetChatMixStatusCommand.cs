/*
 * Polls the master volume and chat mix report, reusing that report's event parser, and returns
 * only the chat mix part.
 */
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol.Events;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetHeadsetChatMixStatusCommand : BaseAvneraGamingGetCommand
    {
        private HeadsetMasterVolumeChatMixStatusCommandEvent headsetMasterVolumeChatMixCommandEvent;

        public GetHeadsetChatMixStatusCommand() :
            base(ReportIds.MasterVolumeChatMixStatus, new Guid("508d841d-9ed2-43c7-bcc9-13d554e3c973"))
        {
            headsetMasterVolumeChatMixCommandEvent = new HeadsetMasterVolumeChatMixStatusCommandEvent();
        }

        /// <summary>
        /// Three-byte request: the report id followed by two zero bytes.
        /// </summary>
        public override byte[] Serialize()
        {
            // Function allows for retries in the firmware, but shouldn't be needed so set to 0
            byte end = 0x00;
            
            return new byte[]
            {
                ReportId,
                end,
                end,
            };
        }

        /// <summary>
        /// The parser returns a MasterVolumeChatMixStatus. The master volume gain is dropped here,
        /// and only the in-game and chat levels are returned.
        /// </summary>
        public override object Deserialize(byte[] bytes)
        {
            return ((MasterVolumeChatMixStatus)headsetMasterVolumeChatMixCommandEvent.Deserialize(bytes)).RegChatMixStatus;
        }

        public override bool Match(byte[] bytes)
        {
            return headsetMasterVolumeChatMixCommandEvent.Match(bytes);
        }
    }
}
