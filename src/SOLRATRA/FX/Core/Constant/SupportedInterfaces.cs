/*
 * Bits a device reports to show which sub-managers it offers, e.g. Lighting | Settings = 0x05.
 */
namespace SOLRATRA.FX.Core.Constant
{
    using System;

    [Flags]
    public enum SupportedInterfaces
    {
        Lighting   = 0x01,
        Macro      = 0x02,
        Settings   = 0x04,
        FWUpgrade  = 0x08
    }
}
