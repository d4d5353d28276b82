/*
 * Mutes or unmutes the microphone with a three-byte MicrophoneState report, the report id the mic
 * queries also use, without awaiting a reply.
 */
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetHeadsetMicMuteCommand : BaseAvneraGamingSetCommand
    {
        

        public bool Muted { get; set; }

        public SetHeadsetMicMuteCommand(bool muted): base(ReportIds.MicrophoneState, new Guid("33b129be-b9a6-41e0-b088-8361136ec1f7"))
        {
            Muted = muted;
        }

        public override byte[] Serialize()
        {
            // Request type 2 selects mute; the gain setter uses 1 and the queries use 0.
            byte requestType = 0x02;
            byte muteState = Muted ? (byte)0x01 : (byte)0x00;

            return new byte[]
            {
                ReportId,
                requestType, 
                muteState,
            };
        }
    }
}
