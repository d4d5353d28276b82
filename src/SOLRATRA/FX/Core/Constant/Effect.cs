/*
 * Three effect bits; Static, Breathing and Blinking are aliases for Color, Morph and Pulse.
 */
namespace SOLRATRA.FX.Core.Constant
{
    using System;

    [Flags]
    public enum Effect
    {
        Morph = 0x01,
        Pulse = 0x02,
        Color = 0x04,
        Static = Color,
        Breathing = Morph,
        Blinking = Pulse
    }
}
