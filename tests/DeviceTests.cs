/*
 * Checks device objects on their own, without the simulated bus or the service: which headset type
 * the factory builds for a vendor and product id, how the battery level follows its curves across
 * a sequence of readings, and what the Afx20 lighting metadata declares.
 */
using System;
using System.Linq;
using Gaming.API.Shared;
using Gaming.Device.DeviceFactory;
using Gaming.Device.Devices;
using Xunit;

namespace Gaming.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void FactoryCreatesTheHeadsetForItsVidAndPidOnly()
        {
            var factory = new GamingDeviceFactory();

            Assert.IsType<AW988HeadsetVersionFenlario>(factory.CreateDevice(0x0B0E, 0xA50A, "1"));
            // 0xA50B differs from the simulated dongle's product id 0xA50A by one, so the factory
            // must match the full pair, not the vendor id alone.
            var unknown = factory.CreateDevice(0x0B0E, 0xA50B, "1");
            Assert.IsType<UnknownHeadset>(unknown);
            // A headset it does not know has no lighting to map a brightness to.
            Assert.Equal(0, unknown.MapBrightnessLevel(BrightnessLevel.Level3));
            Assert.Equal(0, unknown.AFX10.MapBrightnessLevel(BrightnessLevel.Level3));
        }

        [Fact]
        public void BatteryLevelFollowsTheShippedDischargeAndChargeCurves()
        {
            var device = new AW988HeadsetVersionFenlario();
            device.OnConnectedOn();
            // Readings are written in millivolts and passed on as volts, so 3900 becomes 3.9;
            // every call goes to the same device, so the Complete results depend on the readings
            // made before them.
            Func<int, BatteryStatus, int> level = (millivolts, status) => device.CalculateRemainingBatteryInPercent(millivolts / 1000d, status);

            // Discharging (discharge.csv).
            Assert.Equal(70, level(3900, BatteryStatus.BattOk));
            Assert.Equal(20, level(3650, BatteryStatus.Lowbat));
            // Charged (charge.csv): the first reading keeps the last level, none falls below it.
            Assert.Equal(20, level(4050, BatteryStatus.Complete));
            Assert.Equal(50, level(4050, BatteryStatus.Complete));
            Assert.Equal(80, level(4150, BatteryStatus.Complete));
            Assert.Equal(20, level(3800, BatteryStatus.Complete));
            Assert.Equal(100, level(3800, BatteryStatus.Charging));
            Assert.Equal(0, level(3800, BatteryStatus.Error));
        }

        [Fact]
        public void Afx20AnimationsAndStaticInfoComeFromTheShippedMetadata()
        {
            var afx20 = new AW988HeadsetVersionFenlarioAfx20();
            var info = afx20.GetStaticInfo.LigthingInfo;

            Assert.Equal(Enum.GetValues(typeof(PredefinedAnimationsIDsEnum)).Cast<int>(), afx20.PredefinedAnimations.Select(a => a.ID));
            Assert.All(afx20.PredefinedAnimations, a => Assert.Equal(new[] { 1, 2 }, a.Preview.Single().LEDs));
            Assert.Equal(new[] { 61680u }, afx20.PredefinedAnimations.Single(a => a.ID == 19).Colors);
            Assert.Equal(new[] { 1, 2 }, info.Leds.Select(l => l.ID));
            // 0x33 is 0x11 | 0x22, the simulated dongle's zone bytes for zones 0 and 1, so the
            // single group with LEDs 1 and 2 maps to both zones.
            Assert.Equal(0x33, afx20.MapLightIndexes(info.Groups.Single().LEDs));
            Assert.NotNull(info.LightingCapabilities.Brightness);
            Assert.NotNull(afx20.GetStaticInfo.MacroInfo.MacroCapabilities.DelayRange);
        }
    }
}
