/*
 * Firmware contract: read the version, ask whether a given file requires an upgrade, and flash a
 * file, reporting progress as an integer percent and whether a reboot is required.
 */
namespace SOLRATRA.FX.Core.Common
{
    using SOLRATRA.FX.Core.Constant;

    public delegate void OnProgressChangedEvent(object sender, int percent);

    public interface IFWUpgradeManager
    {
        event OnProgressChangedEvent OnProgressChanged;

        Result GetFWVersion(out string version);

        Result IsFWUpgradeRequired(string filename, out bool isUpgradeRequired);

        Result FlashFW(string filename, out bool rebootRequired);
    }
}
