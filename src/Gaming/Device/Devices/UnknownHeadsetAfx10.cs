/*
 * Placeholder lighting logic for a headset with no light zones. Initialize and Release report
 * false, the mappings return 0, empty arrays or fixed defaults, and only the description carries
 * data.
 */
using Gaming.API.Shared.GalraLix;
using Gaming.API.Shared;

namespace Gaming.Device.Devices
{
    public class UnknownHeadsetAfx10 : IAfxLogic
    {
        public UnknownHeadsetAfx10(string name, string description)
        {
            this.DeviceDescription = new DeviceDescription() { DeviceName = name, Description = description };
            this.LightZoneCount = 0;
        }

        public IDeviceDescription DeviceDescription { get; }
        public int LightZoneCount { get; }

        /// <summary>
        /// Never assigned, so it always holds the enum's default value.
        /// </summary>
        public GalraLixActionType LightingCapabilities { get; }
        public bool Initialize()
        {
            return false;
        }

        public bool Release()
        {
            return false;
        }

        public IGalraLixLightZone GetLightData(int index)
        {
            // Any index, even one out of range, returns a new zone with an empty name, 0 and
            // LightLocation.Unknown.
            return new GalraLixLightZone("", 0, LightLocation.Unknown);
        }

        /// <summary>
        /// A new empty array is created on each read.
        /// </summary>
        public IGalraLixLightZone[] LightZones => new IGalraLixLightZone[0];

        public AnimationsTempo ConvertTempo(AnimationType animation, byte tempo)
        {
            return AnimationsTempo.Normal;
        }

        public byte ConvertTempo(AnimationType animation, AnimationsTempo tempo)
        {
            return 0x00;
        }

        public IAnimationDefinition GetAnimationDefinition(AnimationType animationType)
        {
            return null;
        }

        public byte MapBrightnessLevel(BrightnessLevel brightnessLevel)
        {
            return 0;
        }

        public BrightnessLevel UnmapBrightnessLevel(byte brightness)
        {
            // Returns Level4 for every byte, while MapBrightnessLevel returns 0 for every level.
            return BrightnessLevel.Level4;
        }

        public byte MapLightIndexes(int[] lightZones)
        {
            return 0x0;
        }

        public int[] UnmapLightIndexes(byte zone)
        {
            return new int[0];
        }

        public AnimationType[] GetSupportedAnimations()
        {
            return new AnimationType[] {};
        }
    }
}
