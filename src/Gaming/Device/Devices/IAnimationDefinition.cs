/*
 * One animation type's tempo conversions in both directions, plus the zone and colour options it
 * accepts.
 */
using System.Collections.Generic;
using Gaming.API.Shared;

namespace Gaming.Device.Devices
{
    public interface IAnimationDefinition
    {
        AnimationType AnimationType { get; }
        Dictionary<AnimationsTempo, byte> Tempo { get; }
        IAnimationSupported Supported { get; set; }

        byte ConvertTempo(AnimationsTempo tempo);
        AnimationsTempo ConvertTempo(byte tempo);
    }
}
