/*
 * Sends an equalizer control value as a three-byte EqualizerControl report, without awaiting a
 * reply.
 */
using System;
using Gaming.API.Shared;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetEqualizerControlCommand: BaseAvneraGamingSetCommand
    {
        public EqualizerControl EqualizerControl { get; set; }
        public byte Reserved { get; set; }

        public SetEqualizerControlCommand(EqualizerControl equalizerControl, byte reserved = 0x00) : base(ReportIds.EqualizerControl, new Guid("c813c181-2b5a-48e7-9c39-43beb47f458f"))
        {
            EqualizerControl = equalizerControl;
            Reserved = reserved;
        }

        public override byte[] Serialize()
        {
            // The enum is cast to a single byte, so only its low 8 bits are sent. Reserved
            // defaults to 0 and goes out as byte 2.
            return new byte[]
            {
                ReportId, (byte)EqualizerControl, Reserved
            };
        }
    }
}
