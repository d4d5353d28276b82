/*
 * Applies settings as string key-value pairs or restores defaults; neither call returns a Result.
 */
namespace SOLRATRA.FX.Core.Settings
{
    using System.Collections.Generic;

    public interface ISettingsManager
    {
        void ApplySettings(IDictionary<string, string> settings);

        void RestoreDefaults();
    }
}
