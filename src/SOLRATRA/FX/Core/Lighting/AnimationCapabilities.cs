/*
 * Immutable description of what one predefined animation allows: its scope and working mode flags,
 * and which of brightness, tempo, duration and angle can be adjusted. It also gives how many
 * colors the animation takes, which directions it accepts and the duration values it offers. All
 * values are fixed by the constructor, but SupportedDurations is the caller's array reference, so
 * its elements can still change.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    using SOLRATRA.FX.Core.Constant;

    public sealed class AnimationCapabilities
    {
        /// <summary>
        /// Takes nine positional arguments; four bools sit near each other, so swapping two of them
        /// still compiles.
        /// </summary>
        public AnimationCapabilities
        (
            SupportLevel supportLevel,
            WorkingMode workingMode,
            bool supportsBrightnessCtrl,
            bool supportsTempoCtrl,
            bool supportsDurationCtrl,
            int numberOfColorSupported,
            Direction supportedDirections,
            bool supportsAngleCtrl,
            int[] supportedDurations
        )
        {
            this.SupportLevel = supportLevel;
            this.WorkingMode = workingMode;
            this.SupportsBrightnessCtrl = supportsBrightnessCtrl;
            this.SupportsTempoCtrl = supportsTempoCtrl;
            this.SupportsDurationCtrl = supportsDurationCtrl;
            this.NumberOfColorSupported = numberOfColorSupported;
            this.SupportedDirections = supportedDirections;
            this.SupportsAngleCtrl = supportsAngleCtrl;
            this.SupportedDurations = supportedDurations;
        }

        public SupportLevel SupportLevel { get; }
        public WorkingMode WorkingMode { get; }
        public bool SupportsBrightnessCtrl { get; }
        public bool SupportsTempoCtrl { get; }
        public bool SupportsDurationCtrl { get; }
        public int NumberOfColorSupported { get; }
        public Direction SupportedDirections { get; }
        public bool SupportsAngleCtrl { get; }
        public int[] SupportedDurations { get; }
    }
}
