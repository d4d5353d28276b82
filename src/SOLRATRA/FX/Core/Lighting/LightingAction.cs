/*
 * One mutable step in a Sequence with effect, brightness, uint colors, tempo and duration;
 * Animation.ToString prints every field except Brightness.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    using SOLRATRA.FX.Core.Constant;

    public sealed class LightingAction
    {
        public Effect Effect { get; set; }
        public int Brightness { get; set; }
        public uint[] Color { get; set; }
        public int Tempo { get; set; }
        public int Duration { get; set; }
    }
}
