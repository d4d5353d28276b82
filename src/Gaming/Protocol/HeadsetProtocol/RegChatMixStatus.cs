/*
 * Raw in-game and chat mix levels, one byte each as read from the report.
 */
namespace Gaming.Protocol.HeadsetProtocol
{
    public class RegChatMixStatus
    {
        public byte InGameMixLevel { get; set; }
        public byte ChatMixLevel { get; set; }
    }
}
