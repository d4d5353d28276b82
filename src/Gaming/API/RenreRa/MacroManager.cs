/*
 * Exposes the device's macro information through IMacroManager by reading the MacroInfo section of
 * the DeviceManager's metadata and converting it to the library's macro types. Unlike the lighting
 * reads, it takes MacroInfo without regard to the current configuration. Both read methods return
 * Failure with a null out value when metadata or the needed section is missing, or when the
 * conversion throws, and their catch blocks log nothing. Key actions cannot be set through this
 * class.
 */
using SOLRATRA.FX.Core.Macro;
using Gaming.API.Shared.RenreRa;
using NLog;
using System;
using System.Collections.Generic;

namespace Gaming.API.RenreRa
{
    public class MacroManager : IMacroManager
    {
        private static Logger logger = LogManager.GetLogger("MacroManager");
        private readonly DeviceManager _deviceManager;

        /// <summary>
        /// Public, unlike the other managers' constructors, and only stores the DeviceManager.
        /// </summary>
        public MacroManager(DeviceManager deviceManager)
        {
            logger.Trace("Starting MacroManager");
            _deviceManager = deviceManager;
        }

        /// <summary>
        /// Builds MacroCapabilities from the capability record: the delay range becomes
        /// MinMaxValues of Min, Max and Step, wrapped with the two repetition flags, and
        /// SupportedActions is cast to ActionType with its numeric value kept.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result GetMacroCapabilites(
            out MacroCapabilities macroCapabilites)
        {
            macroCapabilites = null;
            DeviceMetadata metaData = _deviceManager.MetaData;

            if (null == metaData)
            {
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            try
            {
                var capabilities = metaData?.MacroInfo?.MacroCapabilities;

                if (null == capabilities)
                {
                    return SOLRATRA.FX.Core.Constant.Result.Failure;
                }

                // A null DelayRange throws here and ends in Failure through the catch block.
                var delays = new SOLRATRA.FX.Core.Common.MinMaxValues(
                    capabilities.DelayRange.Min,
                    capabilities.DelayRange.Max,
                    capabilities.DelayRange.Step);

                var repetitions = new RepetitionCapabilities(
                    capabilities.SupportsKeyPressRepetition,
                    capabilities.SupportsWhileToggleRepetition,
                    delays);

                macroCapabilites = new MacroCapabilities(
                    (SOLRATRA.FX.Core.Constant.ActionType)capabilities.SupportedActions,
                    repetitions);
            }
            catch
            {
                macroCapabilites = null;
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }
            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Converts each key entry into a Key carrying scan code, name, flags and a KeyCapabilities
        /// of configuration type and macro-mode flag, keeping the source order.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result GetKeys(
            out IList<SOLRATRA.FX.Core.Macro.Key> keys)
        {
            keys = null;
            DeviceMetadata metaData = _deviceManager.MetaData;

            if (null == metaData)
            {
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            try
            {
                var keysInfo = metaData?.MacroInfo?.Keys;

                if (keysInfo == null)
                {
                    return SOLRATRA.FX.Core.Constant.Result.Failure;
                }

                keys = new List<SOLRATRA.FX.Core.Macro.Key>();

                foreach (var k in keysInfo)
                {
                    keys.Add(new SOLRATRA.FX.Core.Macro.Key(
                        k.ScanCode,
                        k.Name,
                        k.Flags,
                        new KeyCapabilities(
                            (SOLRATRA.FX.Core.Constant.KeyConfigurationType)k.KeyConfigurationType,
                            k.IsMacroModeAttached)
                       ));
                }
            }
            catch
            {
                keys = null;
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }
            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Both arguments are ignored.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result SetKeyActions(
            IList<ActionPerKey> actionsPerKey,
            bool isTemporal)
        {
            // not supported!
            return SOLRATRA.FX.Core.Constant.Result.Failure;
        }
    }
}
