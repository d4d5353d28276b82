/*
 * Holds the fields of one update entry; Version is normalized when assigned.
 */
using System;

namespace NorlaLia.Core.Common
{
    public class DeviceUpdateMetaData
    {
        private string _version;
        public string Version
        {
            get { return _version; }
            set
            {
                // Pads to at least four characters with leading zeros: "12" becomes "0012".
                _version = value.PadLeft(4, '0');
            }
        }

        public string BaseURL { get; set; }
        public string File { get; set; }
        public string VID { get; set; }
        public string PID { get; set; }
        public string Note { get; set; }
    }
}
