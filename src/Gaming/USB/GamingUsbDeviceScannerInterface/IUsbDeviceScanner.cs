using System;
using System.Collections.Generic;
using UsbDeviceInfo;

namespace Gaming.USB.GamingUsbDeviceScannerInterface
{
    /// <summary>
    /// Watches the attached USB HID devices and tells when one is added or removed.
    /// </summary>
    public interface IUsbDeviceScanner : IDisposable
    {
        IList<UsbHidDeviceInfo> AttachedHidDevices { get; }
        event Action<UsbHidDeviceInfo> UsbHidDeviceAdded;
        event Action<UsbHidDeviceInfo> UsbHidDeviceRemoved;
        void Start();
    }
}
