/*
 * Settable flags that animation definitions fill in with object initialisers and expose through
 * the read-only IAnimationSupported.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Device.Devices
{
    [ExcludeFromCodeCoverage]
    public class AnimationSupported : IAnimationSupported
    {
        public bool OneZoneSupported { get; set; }
        public bool TwoZonesSupported { get; set; }
        public bool ColorASupported { get; set; }
        public bool ColorBSupported { get; set; }
    }

}
