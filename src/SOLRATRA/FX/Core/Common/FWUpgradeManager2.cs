using SOLRATRA.FX.Core.Constant;

namespace SOLRATRA.FX.Core.Common
{
    /// <summary>
    /// It is used to configure the device firmware upgrade.
    /// </summary>
    public interface FWUpgradeManager2
    {
        /// <summary>
        /// Retrieves the version of the device firmware in use.
        /// The "return" value must be checked to see if the
        /// operation succeeded.
        /// </summary>
        /// <param name="version">
        /// The version of the firmware in use.
        /// </param>
        /// <returns></returns>
        Result GetFWVersion(out string[] version);

        /// <summary>
        /// It indicates if the given firmware file can be used
        /// to update the current firmware.
        /// The "return" value must be checked to see if the
        /// operation succeeded.
        /// </summary>
        /// <param name="filename">
        /// The file name of the firmware.
        /// </param>
        /// <param name="isUpgradeRequired">
        /// Is set to <code>true</code> when the
        /// given firmware can be used to update the current one,
        /// <code>false</code> otherwise.
        /// </param>
        /// <returns>
        /// A <code>Result</code>.
        /// </returns>
        Result IsFWUpgradeRequired(
            string filename,
            out bool isUpgradeRequired);

        /// <summary>
        /// Beguins the firmware upgrading process.
        /// The returned object must be examined to see if the
        /// operation succeeded.
        /// </summary>
        /// <param name="filename">
        /// The firmware file name.
        /// </param>
        /// <param name="cultureName">
        /// No used. Must be <code>null</code>.
        /// </param>
        /// <returns>
        /// A <code>FWUpgradeStep</code>.
        /// </returns>
        FWUpgradeStep BeginInteractiveFWUpgrade(
            string filename,
            string cultureName = null);
    }
}
