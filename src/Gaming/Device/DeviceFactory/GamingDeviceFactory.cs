/*
 * Maps a vendor ID and dongle product ID to a registered device object, falling back to an
 * UnknownHeadset when nothing matches. The registry is set once at construction, either one
 * default device or a caller-supplied sequence, and the Known properties project it into arrays.
 */
using Gaming.Device.Devices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gaming.Device.DeviceFactory
{
    /// <summary>
    /// Gaming device factory
    /// </summary>
    public class GamingDeviceFactory
    {
        private List<IGamingDevice> knownDevices = new List<IGamingDevice>();

        public GamingDeviceFactory()
        {
            //Known devices
            knownDevices.Add(new AW988HeadsetVersionFenlario());
        }

        public GamingDeviceFactory(IEnumerable<IGamingDevice> devices)
        {
            if (devices != null)
            {
                // Copying into a new list means later changes to the caller's collection do not
                // change the registry.
                knownDevices = new List<IGamingDevice>(devices);
            }
            else
            {
                // An empty sequence passes this check, and every lookup then returns an
                // UnknownHeadset.
                throw new ArgumentException("Device list cannot be empty");
            }
        }

        public IGamingDevice CreateDevice(IGamingDeviceInfo deviceInfo)
        {
            return CreateDevice(deviceInfo.Vid, deviceInfo.DonglePid, deviceInfo.SerialNumber);
        }

        public IGamingDevice CreateDevice(int vid, int pid, string serialNumber)
        {
            // SingleOrDefault throws if two registered devices share the same vid and pid pair.
            var device = knownDevices.SingleOrDefault(x => x.DonglePid == pid && x.Vid == vid);

            if (device == null)
                return new UnknownHeadset();

            // Returns the registered instance itself, so repeated lookups for the same ids yield
            // the same object.
            return device;
        }

        public IGamingDeviceInfo[] KnownDevices => knownDevices.ToArray();

        public int[] KnownPids => knownDevices.Select(x => x.DonglePid).ToArray();

        public int[] KnownVids => knownDevices.Select(x => x.Vid).ToArray();

        public string[] KnownSerialNumbers => knownDevices.Select(x => x.SerialNumber).ToArray();
    }
}
