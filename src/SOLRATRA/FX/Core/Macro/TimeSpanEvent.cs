/*
 * Macro event whose Type is always TimeSpan, carrying a length in milliseconds as a double; unlike
 * ID and Type, Milliseconds stays settable.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System;

    using SOLRATRA.FX.Core.Constant;

    public sealed class TimeSpanEvent : MacroEvent
    {
        public TimeSpanEvent(Guid id, double milliseconds)
        {
            this.ID = id;
            this.Type = MacroEventType.TimeSpan;
            this.Milliseconds = milliseconds;
        }

        public override Guid ID { get; }
        public override MacroEventType Type { get; }
        public double Milliseconds { get; set; }
    }
}
