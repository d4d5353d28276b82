/*
 * Stands in for a headset that is not recognised, and returns fixed values for almost every
 * member. Its name and description are set to unknown strings, its default colour is built from
 * four bytes and its default brightness is 0. MapBrightnessLevel is the only member that forwards,
 * to the UnknownHeadsetAfx10 created in the constructor. Tempo, animation and battery members
 * ignore their arguments.
 */
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Device.Devices
{
    [ExcludeFromCodeCoverage]
    public class UnknownHeadset : IGamingDevice    {
        #region IGalraLixDevice implementation
        public IDeviceDescription DeviceDescription { get; }
        public int LightZoneCount { get; }
        public GalraLixActionType LightingCapabilities { get; }
        public int Vid { get; }
        public int DonglePid { get; }
        public int HeadsetPid { get; }
        public string Name { get; }
        public string Description { get; }
        public string SerialNumber { get; }
        public double BatteryMax { get; }
        public double BatteryLow { get; }
        public double BatteryCritical { get; }
        public double BatteryShutdown { get; }

        public byte ConvertTempo(AnimationType animation, AnimationsTempo tempo) { return 0; }
        /// <summary>
        /// Both tempo conversions return constants, 0 and Normal, whatever animation or tempo is
        /// passed.
        /// </summary>
        public AnimationsTempo ConvertTempo(AnimationType animation, byte tempo) { return AnimationsTempo.Normal; }

        /// <summary>
        /// Always returns 42, whatever voltage or status is passed.
        /// </summary>
        public int CalculateRemainingBatteryInPercent(double batteryVoltage, BatteryStatus batteryStatus) { return 42; }
        public IAnimationDefinition GetAnimationDefinition(AnimationType animationType) { return null; }
        /// <summary>
        /// Relies on AFX10, which the constructor sets before any caller can reach this method.
        /// </summary>
        public byte MapBrightnessLevel(BrightnessLevel brightnessLevel) { return AFX10.MapBrightnessLevel(brightnessLevel); }
        // IGalraLixDevice implementation
        public IGamingDevice Create()
        {
            // Each call returns a new, separate instance rather than this one.
            return new UnknownHeadset();
        }
        #endregion

        #region IWHGamingDevice implementation

        public LedColor DefaultColor { get; }
        public byte DefaultBrightness { get; }
        public byte AllZones { get; }
        /// <summary>
        /// Reports no zones, and builds a new empty array on every read.
        /// </summary>
        public IGalraLixLightZone[] LightZones => new IGalraLixLightZone[] { };

        public IAfxLogic AFX10 { get; private set; }
        public IAfx20Logic AFX20 { get; }

        public void OnConnectedOn() { }
        public void OnDisconnectedOff() { }

        public UnknownHeadset()
        {
            Name = "Unknown";
            Description = "Unknown headset";
            DefaultColor = new LedColor(0x00, 0x00, 0x00, 0xff);
            DefaultBrightness = 0;
            // Created last so that it reuses the Name and Description set just above.
            AFX10 = new UnknownHeadsetAfx10(Name, Description);
        }
        #endregion 

    }
}
