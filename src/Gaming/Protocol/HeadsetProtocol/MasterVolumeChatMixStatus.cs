/*
 * Decoded master volume gain, kept signed, together with the chat mix levels.
 */
using Gaming.Protocol.HeadsetProtocol.Commands;

namespace Gaming.Protocol.HeadsetProtocol
{
    public class MasterVolumeChatMixStatus
    {
        public int MasterVolumeGain { get; set; }

        public RegChatMixStatus RegChatMixStatus { get; set; }
    }
}
