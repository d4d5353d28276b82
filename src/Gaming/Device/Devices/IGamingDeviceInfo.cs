// ReSharper disable once CheckNamespace
namespace Gaming.Device.Devices
{
    /// <summary>
    /// Identity of a device: vendor and product ids, plus its name, description and serial number.
    /// </summary>
    public interface IGamingDeviceInfo
    {
        int Vid { get; }
        int DonglePid { get; }
        int HeadsetPid { get; }
        string Name { get; }
        string Description { get; }
        string SerialNumber { get; }
    }
}
