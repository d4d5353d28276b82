// Stand-in for the maker's USB HID library (namespace UsbDeviceInfo), which cannot be had: the
// device descriptions and the listing of attached HID devices, read off the simulated bus
// (SimulatedDongle.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using HeadsetSimulation;

namespace UsbDeviceInfo
{
    public class UsbHidDeviceInfo
    {
        public string Name { get; }
        public int VendorId { get; }
        public int ProductId { get; }
        public Version FirmwareVersion { get; }
        public string SerialNumber { get; }
        public string DeviceInstanceId { get; }
        public bool IsGnProtocolSupported { get; }
        public IList<UsbHidDeviceInterfaceInfo> TopLevelCollections { get; }

        internal UsbHidDeviceInfo(SimulatedHidDevice device)
        {
            Name = device.Name;
            VendorId = device.VendorId;
            ProductId = device.ProductId;
            FirmwareVersion = new Version(1, 0);
            SerialNumber = device.SerialNumber;
            DeviceInstanceId = $@"HID\VID_{VendorId:X4}&PID_{ProductId:X4}\{SerialNumber}";
            TopLevelCollections = new List<UsbHidDeviceInterfaceInfo> { new UsbHidDeviceInterfaceInfo(device) };
        }
    }

    /// <summary>
    /// One HID interface (top level collection) of a device.
    /// </summary>
    public class UsbHidDeviceInterfaceInfo
    {
        public string DevicePath { get; }
        public int MainUsagePage { get; }
        internal SimulatedHidDevice Device { get; }

        internal UsbHidDeviceInterfaceInfo(SimulatedHidDevice device)
        {
            Device = device;
            MainUsagePage = device.UsagePage;
            DevicePath = $@"\\?\hid#vid_{device.VendorId:x4}&pid_{device.ProductId:x4}#{device.SerialNumber}#col01";
        }
    }

    /// <summary>
    /// The attached HID devices. DevicesChanged, like the system's device-change notice, carries no
    /// detail and comes on a thread of its own: listeners read the list again.
    /// </summary>
    public static class UsbHidDevices
    {
        public static event EventHandler DevicesChanged;

        static UsbHidDevices()
        {
            SimulatedUsbBus.Changed += () =>
                new Thread(() => DevicesChanged?.Invoke(null, EventArgs.Empty)) { IsBackground = true }.Start();
        }

        public static IList<UsbHidDeviceInfo> GetAttachedDevices()
        {
            return SimulatedUsbBus.Attached.Select(x => new UsbHidDeviceInfo(x)).ToList();
        }
    }
}
