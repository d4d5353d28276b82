/*
 * Contract for the lighting logic of one device. It gives access to the zones and reports
 * capabilities. Its paired Map/Unmap and ConvertTempo methods turn brightness, zones and tempo
 * into device bytes and back. AW988HeadsetVersionFenlarioAfx10 implements it with fixed lookup
 * tables.
 */
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;

namespace Gaming.Device.Devices
{
    public interface IAfxLogic
    {
        IDeviceDescription DeviceDescription { get; }
        int LightZoneCount { get; }
        GalraLixActionType LightingCapabilities { get; }
        bool Initialize();
        bool Release();
        IGalraLixLightZone GetLightData(int index);
        IGalraLixLightZone[] LightZones { get; }

        AnimationsTempo ConvertTempo(AnimationType animation, byte tempo);
        byte ConvertTempo(AnimationType animation, AnimationsTempo tempo);
        IAnimationDefinition GetAnimationDefinition(AnimationType animationType);
        byte MapBrightnessLevel(BrightnessLevel brightnessLevel);
        BrightnessLevel UnmapBrightnessLevel(byte brightness);
        byte MapLightIndexes(int[] zoneIndexes);
        int[] UnmapLightIndexes(byte zone);
        AnimationType[] GetSupportedAnimations();
    }
}
