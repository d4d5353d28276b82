/*
 * Static and Dynamic bits held by AnimationCapabilities.WorkingMode; None is zero.
 */
namespace SOLRATRA.FX.Core.Constant
{
    using System;

    [Flags]
    public enum WorkingMode
    {
        None    = 0x00,
        Static  = 0x01,
        Dynamic = 0x02
    }
}
