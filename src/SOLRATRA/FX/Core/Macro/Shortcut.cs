/*
 * A KeyAction carrying a path string with ID, name and a caller-chosen ActionType; unlike Macro or
 * TextBlock it has no repeat option, delay or repeat count.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System;

    using SOLRATRA.FX.Core.Constant;

    public sealed class Shortcut : KeyAction
    {
        public Shortcut(Guid id, string name, ActionType actionType, string path)
        {
            this.ID = id;
            this.Name = name;
            this.ActionType = actionType;
            this.Path = path;
        }

        public override Guid ID { get; }
        public override string Name { get; }
        public override ActionType ActionType { get; }
        public string Path { get; }
    }
}
