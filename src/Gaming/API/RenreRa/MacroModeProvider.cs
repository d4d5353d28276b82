/*
 * Holds the current macro mode for the device, taking the mode count and colors from the
 * DeviceManager's MacroInfo once, at construction. When MacroInfo is missing, the count stays 0
 * and Colors stays null. SetMode updates CurrentMode and raises ModeChanged.
 */
using SOLRATRA.FX.Core.Common;
using Gaming.API.Shared.RenreRa;
using NLog;

namespace Gaming.API.RenreRa
{
    public class MacroModeProvider : IMacroModeProvider
    {
        private static Logger logger = LogManager.GetLogger("MacroModeProvider");
        private readonly DeviceManager _deviceManager;

        public int MacroModesCount { get; }

        public int CurrentMode { get; private set; }

        public uint[] Colors { get; }

        internal MacroModeProvider(DeviceManager deviceManager)
        {
            _deviceManager = deviceManager;
            MacroInfo info = _deviceManager.MetaData?.MacroInfo;

            if (null == info)
            {
                return;
            }

            MacroModesCount = info.NumberOfModes;
            CurrentMode = 0;
            Colors = info.Colors;
        }

        public event OnModeChangedEvent ModeChanged;

        public SOLRATRA.FX.Core.Constant.Result SetMode(int modeID)
        {
            // Succeeds only for a mode below MacroModesCount that differs from the current one;
            // for example, with 3 modes and mode 0 current, SetMode(2) succeeds, a second
            // SetMode(2) fails, and SetMode(3) fails.
            if (modeID < MacroModesCount && CurrentMode != modeID)
            {
                CurrentMode = modeID;
                ModeChanged?.Invoke(this, CurrentMode);
                return SOLRATRA.FX.Core.Constant.Result.Success;
            }
            return SOLRATRA.FX.Core.Constant.Result.Failure;
        }
    }
}
