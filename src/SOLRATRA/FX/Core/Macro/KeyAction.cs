/*
 * Subclasses override the three virtual get-only properties; a bare KeyAction returns defaults,
 * and its ActionType of 0 matches no named flag.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System;

    using SOLRATRA.FX.Core.Constant;

    /// <summary>
    /// Base class for macros.
    /// </summary>
    public class KeyAction
    {
        public virtual Guid ID { get; }
        public virtual string Name { get; }
        public virtual ActionType ActionType { get; }
    }
}
