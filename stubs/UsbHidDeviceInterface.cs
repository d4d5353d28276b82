// Stand-in for the maker's USB HID library (namespace UsbHidDeviceInterface), which cannot be had:
// only the members its callers use, plus HidConnection, an open handle on one top level collection
// of a device of the simulated bus (SimulatedDongle.cs).
using System;
using System.Collections.ObjectModel;
using System.IO;
using HeadsetSimulation;
using UsbDeviceInfo;

namespace UsbHidDeviceInterface
{
    public enum UsageType
    {
        Button,
        Value
    }

    public enum ReportType
    {
        Input,
        Output,
        Feature
    }

    public class InputReportReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// The report as read: the report id at [0], padded to the report's length.
        /// </summary>
        public byte[] Data { get; }

        public InputReportReceivedEventArgs(byte[] data)
        {
            Data = data;
        }
    }

    public interface IUsbHidDevice : IDisposable
    {
        string SerialNumber { get; }
        ReadOnlyCollection<ITopLevelCollection> TopLevelCollections { get; }
    }

    public interface ITopLevelCollection : IDisposable
    {
        int MainUsagePage { get; }
        bool IsOpen { get; }
        void Open();
        void Close();
        bool HasUsage(int usagePage, int usage, UsageType usageType, ReportType reportType);
        void SetHidButtonOutput(int usagePage, int usage, bool value);
        void SetHidValueArrayOutput(int usagePage, int usage, byte[] value);
        bool GetHidButtonFeature(int usagePage, int usage);
        void SetHidButtonFeature(int usagePage, int usage, bool value);
    }

    /// <summary>
    /// An open handle on one top level collection. Input reports arrive on the device's own read
    /// thread, in order; Removed is raised there once when the device is unplugged.
    /// </summary>
    public class HidConnection : IDisposable
    {
        private readonly SimulatedHidDevice device;

        public event EventHandler<InputReportReceivedEventArgs> InputReportReceived;
        public event EventHandler Removed;

        private HidConnection(SimulatedHidDevice device)
        {
            this.device = device;
            device.InputReport += OnInputReport;
            device.Unplugged += OnUnplugged;
        }

        public static HidConnection Open(UsbHidDeviceInterfaceInfo info)
        {
            if (!info.Device.IsAttached)
                throw new IOException("Device not connected: " + info.DevicePath);
            return new HidConnection(info.Device);
        }

        /// <summary>
        /// Writes an output report; report[0] is its report id.
        /// </summary>
        public void WriteOutputReport(byte[] report)
        {
            if (!device.IsAttached)
                throw new IOException("Device not connected");
            device.OnOutputReport((byte[])report.Clone());
        }

        // The simulated devices declare no usages besides their vendor-defined reports.
        public bool HasUsage(int usagePage, int usage, UsageType usageType, ReportType reportType) => false;
        public bool GetButton(ReportType reportType, int usagePage, int usage) => throw new IOException("Usage not found");
        public void SetButton(ReportType reportType, int usagePage, int usage, bool value) => throw new IOException("Usage not found");
        public void SetValueArray(ReportType reportType, int usagePage, int usage, byte[] value) => throw new IOException("Usage not found");

        private void OnInputReport(byte[] data) => InputReportReceived?.Invoke(this, new InputReportReceivedEventArgs(data));

        private void OnUnplugged() => Removed?.Invoke(this, EventArgs.Empty);

        public void Dispose()
        {
            device.InputReport -= OnInputReport;
            device.Unplugged -= OnUnplugged;
        }
    }
}
