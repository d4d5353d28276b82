/*
 * Decoded microphone report: a signed gain in decibels and a mute state, with a readable form for
 * logging.
 */
using Gaming.API.Shared;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Protocol.HeadsetProtocol
{
    [ExcludeFromCodeCoverage]
    public class MicState
    {
        public int Gain { get; set; }

        public MicMuteState MuteState { get; set; }

        public override string ToString()
        {
            return $"Gain: {Gain}dB - Mute state: {MuteState}";
        }
    }
}
