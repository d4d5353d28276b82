/*
 * Immutable integer range with a step size; the constructor stores all three values without
 * validating them.
 */
namespace SOLRATRA.FX.Core.Common
{
    public sealed class MinMaxValues
    {
        public MinMaxValues(int min, int max, int steps)
        {
            this.Min = min;
            this.Max = max;
            this.Step = steps;
        }

        public int Min { get; }
        public int Max { get; }
        public int Step { get; }
    }
}
