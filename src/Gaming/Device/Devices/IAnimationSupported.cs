// ReSharper disable once CheckNamespace
namespace Gaming.Device.Devices
{
    /// <summary>
    /// Read-only view of the zone counts and colour slots an animation accepts; AnimationSupported
    /// adds setters.
    /// </summary>
    public interface IAnimationSupported
    {
        bool OneZoneSupported { get; }
        bool TwoZonesSupported { get; }
        bool ColorASupported { get; }
        bool ColorBSupported { get; }
    }
}
