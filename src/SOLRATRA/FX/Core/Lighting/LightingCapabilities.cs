/*
 * Immutable summary of a device's lighting abilities, as returned by
 * ILightingManager.GetLightingCapabilites. Tempo and duration come as labelled integer lists, and
 * brightness and angle as min, max and step ranges. Effects, directions, brightness control and
 * custom animation support are flag sets. Two booleans cover key-press playback and changing the
 * boot-up animation.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    using SOLRATRA.FX.Core.Common;
    using SOLRATRA.FX.Core.Constant;

    public sealed class LightingCapabilities
    {
        /// <summary>
        /// Ten positional arguments; tempo and duration share a type, as do brightness and angle,
        /// so swapping either pair still compiles.
        /// </summary>
        public LightingCapabilities
        (
            Effect supportedEffects,
            TextValueList tempo,
            TextValueList duration,
            BrightnessControlLevel brightnessControlLevel,
            MinMaxValues brightness,
            Direction directions,
            MinMaxValues angle,
            bool onKeyPressSupported,
            bool canChangeBootupAnimation,
            CustomAnimationSupportLevel customAnimationsSupport
        )
        {
            this.SupportedEffects = supportedEffects;
            this.Tempo = tempo;
            this.Duration = duration;
            this.BrightnessControlLevel = brightnessControlLevel;
            this.Brightness = brightness;
            this.Directions = directions;
            this.Angle = angle;
            this.OnKeyPressSupported = onKeyPressSupported;
            this.CanChangeBootupAnimation = canChangeBootupAnimation;
            this.CustomAnimationsSupport = customAnimationsSupport;
        }

        public Effect SupportedEffects { get; }
        public TextValueList Tempo { get; }
        public TextValueList Duration { get; }
        public BrightnessControlLevel BrightnessControlLevel { get; }
        public MinMaxValues Brightness { get; }
        public Direction Directions { get; }
        public MinMaxValues Angle { get; }
        public bool OnKeyPressSupported { get; }
        public bool CanChangeBootupAnimation { get; }
        public CustomAnimationSupportLevel CustomAnimationsSupport { get; }
    }
}
