/*
 * The colour and brightness a device starts from by default.
 */
using Gaming.API.Shared;

namespace Gaming.Device.Devices
{
    public interface IDeviceDefault
    {
        LedColor DefaultColor { get; }
        byte DefaultBrightness { get; }
    }
}
