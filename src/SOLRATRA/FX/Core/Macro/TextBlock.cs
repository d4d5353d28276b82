/*
 * A KeyAction that carries a text string instead of an event list, with the same repeat option,
 * delay and settable MaxRepeatCount as Macro. ActionType is taken from the caller rather than
 * fixed to TextBlock, so the value passed in is kept as given.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System;

    using SOLRATRA.FX.Core.Constant;

    public sealed class TextBlock : KeyAction
    {
        public TextBlock(Guid id, string name, ActionType actionType, RepeatOption repeatOption, int delay, string text)
        {
            this.ID = id;
            this.Name = name;
            this.ActionType = actionType;
            this.RepeatOption = repeatOption;
            this.Delay = delay;
            this.Text = text;
        }

        public override Guid ID { get; }
        public override string Name { get; }
        public override ActionType ActionType { get; }
        public string Text { get; }
        public RepeatOption RepeatOption { get; }
        public int Delay { get; }
        public int MaxRepeatCount { get; set; }
    }
}
