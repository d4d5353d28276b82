/*
 * Base event whose virtual ID and Type are overridden by KeyboardEvent and TimeSpanEvent.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System;

    using SOLRATRA.FX.Core.Constant;

    public class MacroEvent
    {
        public virtual Guid ID { get; }
        public virtual MacroEventType Type { get; }
    }
}
