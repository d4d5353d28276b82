/*
 * Lighting contract for one device. Callers query capabilities, LEDs, groups and predefined
 * animations. They can then start, stop or play animations, set default and boot-up animations,
 * and set macro mode colors and global brightness. Each call reports a Result.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    using SOLRATRA.FX.Core.Constant;
    using System.Collections.Generic;

    public interface ILightingManager
    {
        Result GetLightingCapabilites(out LightingCapabilities lightingCapabilites);

        Result GetLeds(out IList<Led> leds);

        Result GetGroups(out IList<Group> groups);

        Result GetPredefinedAnimations(out IList<PredefinedAnimation> animations);

        Result StartAnimation(int animationId);

        Result StopAnimation();

        Result SetDefaultCustomAnimation(Animation animation);

        Result SetDefaultPredefinedAnimation(PredefinedAnimation animation);

        Result PlayAnimation(Animation animation);

        Result PlayCustomizedPredifinedAnimation(PredefinedAnimation animation);

        Result SetBootupAnimation(int animationId);

        Result SetColorsForMacroModes(uint[] newColors);

        /// <summary>
        /// The optional flag defaults to false when it is omitted.
        /// </summary>
        Result SetGlobalBrightnessLevel(int brightness, bool includePowerStatus = false);
    }
}
