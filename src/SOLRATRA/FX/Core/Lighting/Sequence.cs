/*
 * Mutable run of LightingActions over LED IDs, with a play trigger and a loop flag; both lists
 * start null.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    using SOLRATRA.FX.Core.Constant;
    using System.Collections.Generic;

    public sealed class Sequence
    {
        public PlayOnEvent PlayOnEvent { get; set; }
        public bool IsLooped { get; set; }
        public IList<int> LEDs { get; set; }
        public IList<LightingAction> Actions { get; set; }
    }
}
