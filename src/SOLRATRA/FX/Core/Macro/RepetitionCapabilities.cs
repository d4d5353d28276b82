/*
 * Repetition limits: key-press support, toggling support and a delay range are fixed by the
 * constructor, while RepeatXNumberOfTimes is settable and false until assigned.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using SOLRATRA.FX.Core.Common;
    using SOLRATRA.FX.Core.Constant;


    public sealed class RepetitionCapabilities
    {
        public RepetitionCapabilities(bool keyPress, bool toggling, MinMaxValues delay)
        {
            this.KeyPress = keyPress;
            this.Toggling = toggling;
            this.Delay = delay;
        }

        public bool KeyPress { get; }
        public bool Toggling { get; }
        public MinMaxValues Delay { get; }
        public bool RepeatXNumberOfTimes { get; set; }
    }
}
