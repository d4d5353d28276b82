/*
 * Parses microphone reports into a MicState. Byte 1 is a signed gain, so 0xFD gives -3 dB, and
 * byte 2 is the mute state.
 */
using Gaming.API.Shared;
using Gaming.Protocol.BaseProtocol;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class HeadsetMicCommandEvent : IGamingCommandEvent
    {
        public byte ReportId { get { return ReportIds.MicrophoneState; } }

        public object Deserialize(byte[] bytes)
        {
            var gain = bytes[1];
            var state = bytes[2];

            var muteState = (MicMuteState)state;

            return new MicState { MuteState = muteState, Gain = (sbyte)gain };
        }

        public bool Match(byte[] bytes)
        {
            return bytes[0] == ReportId;
        }
    }
}
