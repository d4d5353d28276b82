/*
 * A KeyAction shaped like Keystroke, except that Events has a setter so the list can be swapped
 * later. ActionType comes from the caller.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System;
    using System.Collections.Generic;

    using SOLRATRA.FX.Core.Constant;

    public sealed class Macro : KeyAction
    {
        public Macro(Guid id, string name, ActionType actionType, RepeatOption repeatOption, int delay, IList<MacroEvent> events)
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
        public IList<MacroEvent> Events { get; set; }
        public RepeatOption RepeatOption { get; }
        public int Delay { get; }
        /// <summary>
        /// Settable after construction; 0 until assigned.
        /// </summary>
        public int MaxRepeatCount { get; set; }
    }
}
