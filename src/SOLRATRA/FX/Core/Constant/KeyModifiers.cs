/*
 * Modifier key bits combined by OR, e.g. Ctrl | Alt = 0x06.
 */
namespace SOLRATRA.FX.Core.Constant
{
    using System;

    [Flags]
    public enum KeyModifiers
    {
        None  = 0x00,
        Shift = 0x01,
        Ctrl  = 0x02,
        Alt   = 0x04,
        Win   = 0x08
    }
}
