/*
 * A KeyAction whose ActionType is always Custom, because the constructor sets it rather than
 * taking it from the caller. It also holds target key IDs and a description, and all of its
 * members are read-only after construction.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System;
    using System.Collections.Generic;

    using SOLRATRA.FX.Core.Constant;

    public sealed class CustomAction : KeyAction
    {
        public CustomAction(Guid id, string name, IList<int> targetKeys, string description)
        {
            this.ID = id;
            this.Name = name;
            this.ActionType = Constant.ActionType.Custom;
            this.TargetKeys = targetKeys;
            this.Description = description;
        }

        public override Guid ID { get; }
        public override string Name { get; }
        public override ActionType ActionType { get; }
        public IList<int> TargetKeys { get; }
        public string Description { get; }
    }
}
