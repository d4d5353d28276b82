/*
 * Contract for turning host-side lighting values into device bytes and types. It covers brightness
 * levels and percentages, zone index lists, integer tempos, predefined animation ids and effects,
 * colour values with brightness, and the device's static metadata.
 */
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using Gaming.API.Shared;
using Gaming.API.Shared.RenreRa;
using System.Collections.Generic;

namespace Gaming.Device.Devices
{
    public interface IAfx20Logic
    {
        byte MapBrightnessLevel(BrightnessLevel brightnessLevel);
        byte MapLightIndexes(IList<int> zoneIndexes);
        byte MapTempo(AnimationType animation, int tempo);
        AnimationType MapAnimationIDtoType(int predefinedAnimationId);

        IList<PredefinedAnimation> PredefinedAnimations { get; }

        DeviceMetadata GetStaticInfo { get; }

        byte MapBrightness(int brightnessPct);
        LedColor MapColor(uint value, int brightness);
        AnimationType MapEffectToAnimationType(Effect effect);

    }
}
