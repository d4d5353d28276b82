/*
 * Immutable pair: the action kinds a device accepts as ActionType flags, e.g. Keystroke | Macro =
 * 0x03, and its repetition capabilities.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using SOLRATRA.FX.Core.Constant;

    public sealed class MacroCapabilities
    {
        public MacroCapabilities(ActionType supportedActions, RepetitionCapabilities repetitionCaps)
        {
            this.SupportedActions = supportedActions;
            this.RepetitionCaps = repetitionCaps;
        }

        public ActionType SupportedActions { get; }
        public RepetitionCapabilities RepetitionCaps { get; }
    }
}
