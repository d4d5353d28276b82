/*
 * Tracks which macro mode is selected. It takes the mode count and colors from the device
 * metadata, writes each change to the device while connected and raises ModeChanged on every
 * change.
 */
using NorlaLia_Metadata.Classes;
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using System;

namespace NorlaLia.Core.Common
{
    public class MacroModeProvider : IMacroModeProvider
    {
        DeviceManager _deviceManager;

        public int MacroModesCount { get; }
        public int CurrentMode { get; private set; }
        public UInt32[] Colors { get; }

        public event OnModeChangedEvent ModeChanged;

        internal MacroModeProvider(DeviceManager deviceManager)
        {
            _deviceManager = deviceManager;
            _deviceManager.Connected += _deviceManager_Connected;

            MacroInfo macroInfo = _deviceManager.MetaData?.MacroInfo;
            if (macroInfo == null)
            {
                return;
            }

            MacroModesCount = macroInfo.NumberOfModes;
            CurrentMode = 0;
            Colors = macroInfo.Colors;
        }
        
        /// <summary>
        /// On each connect the device's own mode is adopted; because the device is connected at
        /// that point, SetMode also writes it back.
        /// </summary>
        private void _deviceManager_Connected(object sender)
        {
            SetMode(_deviceManager.MacroDevice.GetCurrentMacroMode());
        }

        public Result SetMode(int modeID)
        {
            // A mode equal to the current one, or not below MacroModesCount, returns
            // EXECUTE_FAILED and raises no event. A mode chosen while disconnected is only stored.
            if ((modeID < MacroModesCount) && (CurrentMode != modeID))
            {
                CurrentMode = modeID;
                if (_deviceManager.IsConnected)
                {
                    _deviceManager.MacroDevice.SetCurrentMacroMode(modeID);
                }
                ModeChanged?.Invoke(this, CurrentMode);

                return Result.EXECUTE_SUCCESSFULL;
            }

            return Result.EXECUTE_FAILED;
        }
    }
}
