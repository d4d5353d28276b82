/*
 * AuthorizedDevice is a plain data holder with five settable string fields for one device entry,
 * and AuthorizedDeviceInfo wraps a list of them.
 */
namespace SOLRATRA.FX.Core.Common
{
    using System.Collections.Generic;

    public sealed class AuthorizedDevice
    {
        public string VID { get; set; }
        public string PID { get; set; }
        public string Model { get; set; }
        public string OPStoreID { get; set; }
        public string Version { get; set; }
    }

    public sealed class AuthorizedDeviceInfo
    {
        public IList<AuthorizedDevice> AuthorizedDevices { get; set; }
    }
}
