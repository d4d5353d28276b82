/*
 * Immutable per-key traits: the configuration kinds the key accepts, as KeyConfigurationType
 * flags, and whether it is attached to a macro mode.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using SOLRATRA.FX.Core.Constant;

    public sealed class KeyCapabilities
    {
        public KeyCapabilities(KeyConfigurationType keyType, bool isMacroModeAttached)
        {
            this.KeyType = keyType;
            this.IsMacroModeAttached = isMacroModeAttached;
        }

        public KeyConfigurationType KeyType { get; }
        public bool IsMacroModeAttached { get; }
    }
}
