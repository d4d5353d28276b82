/*
 * Device categories auto-numbered from 1, so Keyboard is 2 and GraphicAmplifier is 7.
 */
namespace SOLRATRA.FX.Core.Constant
{
    public enum DeviceType : int
    {
        Chassis = 0x01,
        Keyboard,
        Mouse,
        Monitor,
        Headset,
        InternalKeyboard,
        GraphicAmplifier,
        Custom = 0x63
    }
}
