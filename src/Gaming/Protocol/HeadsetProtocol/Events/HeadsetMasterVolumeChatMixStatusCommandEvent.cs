/*
 * Parses the master volume and chat mix report: a signed gain in byte 1, and the in-game and chat
 * mix levels in bytes 2 and 3.
 */
using Gaming.Protocol.BaseProtocol;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class HeadsetMasterVolumeChatMixStatusCommandEvent : IGamingCommandEvent
    {
        public byte ReportId { get { return ReportIds.MasterVolumeChatMixStatus; } }

        public object Deserialize(byte[] bytes)
        {
            // Read as signed, so 0xF6 gives a gain of -10.
            var master = (sbyte)bytes[1];

            var ingameMix = bytes[2];
            var chatMix = bytes[3];

            return new MasterVolumeChatMixStatus
            {
                MasterVolumeGain = master,
                RegChatMixStatus = new RegChatMixStatus { InGameMixLevel = ingameMix, ChatMixLevel = chatMix }
            };
        }

        public bool Match(byte[] bytes)
        {
            return bytes[0] == ReportId;
        }
    }
}
