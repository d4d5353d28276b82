/*
 * Carries one LED animation's settings: zone, tempo, animation type, options and two colours. All
 * are get-only properties set once in the constructor.
 */
using Gaming.API.Shared;

namespace Gaming.Protocol.HeadsetProtocol
{
    public class RawAnimation
    {
        public byte Zone { get; }
        public byte Tempo { get; }
        public byte AnimationType { get; }
        public byte Options { get; }
        public LedColor ColorA { get; }
        public LedColor ColorB { get; }

        public RawAnimation(byte zone, byte tempo, byte animationType, byte options, LedColor colorA, LedColor colorB)
        {
            Zone = zone;
            Tempo = tempo;
            AnimationType = animationType;
            Options = options;
            ColorA = colorA;
            ColorB = colorB;
        }
    }
}
