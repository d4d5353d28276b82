/*
 * Direction bit flags that combine, e.g. LeftToRight | UpToDown = 0x09; None is zero, so
 * HasFlag(None) is always true and cannot test for it.
 */
namespace SOLRATRA.FX.Core.Constant
{
    using System;

    [Flags]
    public enum Direction
    {
        None                       = 0x00,
        LeftToRight                = 0x01,
        RightToLeft                = 0x02,
        DownToUp                   = 0x04,
        UpToDown                   = 0x08,
        Clockwise                  = 0x10,
        CounterClockwise           = 0x20,
        LeftToRightThenRightToLeft = 0x40,
        RightToLeftThenLeftToRight = 0x80
    }
}
