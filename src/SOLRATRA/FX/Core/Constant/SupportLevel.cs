/*
 * Scope bits held by AnimationCapabilities.SupportLevel; LED, Device and Power may combine.
 */
namespace SOLRATRA.FX.Core.Constant
{
    using System;

    [Flags]
    public enum SupportLevel
    {
        LED    = 0x01,
        Device = 0x02,
        Power  = 0x04
    }
}
