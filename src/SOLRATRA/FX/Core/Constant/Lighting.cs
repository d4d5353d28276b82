/*
 * Small lighting enums: when a sequence or animation plays, how an action repeats, and bit sets
 * for brightness control and custom animation support.
 */
namespace SOLRATRA.FX.Core.Constant
{
    using System;

    public enum PlayOnEvent
    {
        Static        = 0x00,
        OnKeyPress    = 0x01,
        OnKeyRelease  = 0x02,
        Nil           = Static
    }

    public enum RepeatOption
    {
        None                = 0x00,
        Toggle              = 0x01,
        WhilePressed        = 0x02,
        /// <summary>
        /// Not a flag set: the values run from 0 to 3 and are not combined.
        /// </summary>
        RepeatXNumberOfTimes= 0x03
    }

    [Flags]
    public enum BrightnessControlLevel
    {
        LED    = 0x01,
        Global = 0x02
    }

    [Flags]
    public enum CustomAnimationSupportLevel
    {
        None = 0,
        Save = 0x01,
        Play = 0x02
    }
}
