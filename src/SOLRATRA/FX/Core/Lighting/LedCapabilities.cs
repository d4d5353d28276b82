/*
 * Fixed traits of one LED: whether it can be turned off, whether it is tied to a macro mode, and
 * whether it is the power status LED.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    public sealed class LedCapabilities
    {
        public LedCapabilities(bool canBeTurnedOff, bool isMacroModeAttached, bool isPowerStatusLED)
        {
            this.CanBeTurnedOff = canBeTurnedOff;
            this.IsMacroModeAttached = isMacroModeAttached;
            this.IsPowerStatusLED = isPowerStatusLED;
        }

        public bool CanBeTurnedOff { get; }
        public bool IsMacroModeAttached { get; }
        public bool IsPowerStatusLED { get; }
    }
}
