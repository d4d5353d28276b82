using Gaming.USB.GamingUsbDeviceScannerInterface;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using UsbDeviceInfo;

namespace Gaming.USB.GamingUsbDeviceScanner
{
    /// <summary>
    /// Keeps the list of attached HID devices of the given vendor IDs. On each device-change notice
    /// it reads the attached devices again and raises removed, then added, for the difference.
    /// Devices of other vendors are never listed or reported.
    /// </summary>
    public class UsbDeviceScanner : IUsbDeviceScanner
    {
        private static Logger logger = LogManager.GetLogger("UsbDeviceScanner");

        private readonly int[] vendorIds;
        private readonly object scanLock = new object();
        private List<UsbHidDeviceInfo> attachedHidDevices = new List<UsbHidDeviceInfo>();
        private bool started;

        public event Action<UsbHidDeviceInfo> UsbHidDeviceAdded;
        public event Action<UsbHidDeviceInfo> UsbHidDeviceRemoved;

        public UsbDeviceScanner(int[] vendorIds)
        {
            this.vendorIds = vendorIds;
        }

        /// <summary>
        /// The devices as of the last notice. Each notice replaces the list, so a list once read
        /// does not change.
        /// </summary>
        public IList<UsbHidDeviceInfo> AttachedHidDevices
        {
            get { return attachedHidDevices; }
        }

        /// <summary>
        /// Fills the list with the devices attached now, without raising added for them, and starts
        /// watching.
        /// </summary>
        public void Start()
        {
            lock (scanLock)
            {
                if (started)
                    return;
                started = true;
                UsbHidDevices.DevicesChanged += OnDevicesChanged;
                attachedHidDevices = ReadAttachedHidDevices();
            }
        }

        private List<UsbHidDeviceInfo> ReadAttachedHidDevices()
        {
            return UsbHidDevices.GetAttachedDevices().Where(x => vendorIds.Contains(x.VendorId)).ToList();
        }

        /// <summary>
        /// Notices are handled one at a time, so listeners see the changes in order.
        /// </summary>
        private void OnDevicesChanged(object sender, EventArgs e)
        {
            try
            {
                lock (scanLock)
                {
                    if (!started)
                        return;
                    var previous = attachedHidDevices;
                    var current = ReadAttachedHidDevices();
                    attachedHidDevices = current;

                    foreach (var info in previous.Where(x => !current.Any(y => y.DeviceInstanceId == x.DeviceInstanceId)))
                    {
                        logger.Info($"USB HID device removed ({info.DeviceInstanceId})");
                        UsbHidDeviceRemoved?.Invoke(info);
                    }
                    foreach (var info in current.Where(x => !previous.Any(y => y.DeviceInstanceId == x.DeviceInstanceId)))
                    {
                        logger.Info($"USB HID device added ({info.DeviceInstanceId})");
                        UsbHidDeviceAdded?.Invoke(info);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception);
            }
        }

        /// <summary>
        /// Stops watching; the list keeps its last contents.
        /// </summary>
        public void Dispose()
        {
            lock (scanLock)
            {
                started = false;
                UsbHidDevices.DevicesChanged -= OnDevicesChanged;
            }
        }
    }
}
