/*
 * Reports macro mode count, current mode and uint colors, switches mode by ID, and raises
 * ModeChanged with an int argument.
 */
namespace SOLRATRA.FX.Core.Common
{
    using SOLRATRA.FX.Core.Constant;

    public delegate void OnModeChangedEvent(object sender, int arg);

    public interface IMacroModeProvider
    {
        int MacroModesCount { get; }

        int CurrentMode { get; }

        uint[] Colors { get; }

        event OnModeChangedEvent ModeChanged;

        Result SetMode(int modeID);
    }
}
