/*
 * A KeyAction holding an ordered list of MacroEvents plus a repeat option and delay. Unlike Macro,
 * its Events list cannot be replaced after construction. ActionType is whatever the caller passes
 * and is not fixed to Keystroke.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System;
    using System.Collections.Generic;

    using SOLRATRA.FX.Core.Constant;

    public sealed class Keystroke : KeyAction
    {
        public Keystroke(Guid id, string name, ActionType actionType, RepeatOption repeatOption, int delay, IList<MacroEvent> events)
        {
            this.ID = id;
            this.Name = name;
            this.ActionType = actionType;
            this.RepeatOption = repeatOption;
            this.Delay = delay;
            this.Events = events;
        }

        public override Guid ID { get; }
        public override string Name { get; }
        public override ActionType ActionType { get; }
        public IList<MacroEvent> Events { get; }
        public RepeatOption RepeatOption { get; }
        public int Delay { get; }
        /// <summary>
        /// The only settable member; it stays 0 until assigned.
        /// </summary>
        public int MaxRepeatCount { get; set; }
    }
}
