/*
 * Key configuration bits; one key may allow several, e.g. Macro | KeyReplacement = 0x03.
 */
namespace SOLRATRA.FX.Core.Constant
{
    using System;

    [Flags]
    public enum KeyConfigurationType
    {
        Macro              = 0x01,
        KeyReplacement     = 0x02,
        MacroModeController = 0x04
    }
}
