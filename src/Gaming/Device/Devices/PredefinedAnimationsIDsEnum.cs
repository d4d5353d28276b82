/*
 * Numeric ids for predefined animations, matched by name to animation kinds.
 */
namespace Gaming.Device.Devices
{
    public enum PredefinedAnimationsIDsEnum
    {
        Morph = 1,
        Pulse = 2,
        Color = 4,
        Breathing = 7,
        Spectrum = 8,
        Arrow = 12,
        StaticDefaultBlue = 19,
    }
}
