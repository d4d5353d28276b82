/*
 * A complete device: identity, defaults, both lighting logic interfaces, connection callbacks,
 * battery percentage and brightness mapping.
 */
using Gaming.API.Shared;

namespace Gaming.Device.Devices
{
    public interface IGamingDevice: IGamingDeviceInfo, IDeviceDefault
    {
        byte AllZones { get; }

        IAfxLogic AFX10 { get; }
        IAfx20Logic AFX20 { get; }

        void OnConnectedOn();
        void OnDisconnectedOff();

        int CalculateRemainingBatteryInPercent(double batteryVoltageInVolt, BatteryStatus batteryStatus);
        byte MapBrightnessLevel(BrightnessLevel brightnessLevel);
    }
}
