/*
 * Works out once, in the constructor, whether the machine's manufacturer name begins with the
 * vendor name. On Windows the name comes from the BIOS key in the registry, elsewhere from the DMI
 * sys_vendor file. A missing value or a read error gives null, which counts as not a vendor
 * system.
 */
using System;
using System.IO;
using Microsoft.Win32;
using NLog;

namespace Gaming.Controllers.Utils
{
    /// <summary>
    /// Reads the machine's manufacturer once, as the system reports it; a machine that reports
    /// none is not a vendor system.
    /// </summary>
    public class GamingSystemInformation : IGamingSystemInformation
    {
        private static Logger logger = LogManager.GetLogger("MainController");
        private const string VENDOR = "Cyberel";

        public GamingSystemInformation()
        {
            var manufacturer = ReadManufacturer();
            // Trim removes the newline the sysfs file ends with, and the match ignores case, so
            // "cyberel inc\n" counts.
            IsCyberelSystem = manufacturer != null && manufacturer.Trim().StartsWith(VENDOR, StringComparison.OrdinalIgnoreCase);
            logger.Info($"System manufacturer '{manufacturer}' ({(IsCyberelSystem ? "" : "not ")}{VENDOR} system)");
        }

        public bool IsCyberelSystem { get; }

        private static string ReadManufacturer()
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // The as-cast turns a missing or non-string value into null.
                    return Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer", null) as string;
                }

                const string sysVendor = "/sys/class/dmi/id/sys_vendor";
                return File.Exists(sysVendor) ? File.ReadAllText(sysVendor) : null;
            }
            catch (Exception e)
            {
                // A read failure is only a warning, so the constructor never throws.
                logger.Warn($"Could not read the system manufacturer ({e.Message})");
                return null;
            }
        }
    }
}
