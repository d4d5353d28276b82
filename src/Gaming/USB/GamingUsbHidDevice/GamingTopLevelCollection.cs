using NLog;
using System;
using UsbDeviceInfo;
using UsbHidDeviceInterface;

namespace Gaming.USB.GamingUsbHidDevice
{
    /// <summary>
    /// One top level collection of a GamingUsbHidDevice, read and written through a connection of
    /// the HID library while it is open. When the device goes away the collection closes and tells
    /// its device.
    /// </summary>
    public class GamingTopLevelCollection : IGamingTopLevelCollection
    {
        private static Logger logger = LogManager.GetLogger("GamingUsbHidDevice");

        /// <summary>
        /// Telephony page, Phone usage: the feature button a certified device sets.
        /// </summary>
        private const int TelephonyUsagePage = 0x0B;
        private const int PhoneUsage = 0x01;

        private readonly UsbHidDeviceInterfaceInfo info;
        private readonly GamingUsbHidDevice device;
        private readonly object connectionLock = new object();
        private HidConnection connection;

        public event EventHandler<InputReportReceivedEventArgs> InputReportReceived;

        public int MainUsagePage
        {
            get { return info.MainUsagePage; }
        }

        public bool IsOpen
        {
            get { return connection != null; }
        }

        public GamingTopLevelCollection(UsbHidDeviceInterfaceInfo info, GamingUsbHidDevice device)
        {
            this.info = info;
            this.device = device;
        }

        public void Open()
        {
            lock (connectionLock)
            {
                if (connection != null)
                    return;
                connection = HidConnection.Open(info);
                connection.InputReportReceived += OnInputReportReceived;
                connection.Removed += OnRemoved;
            }
        }

        public void Close()
        {
            lock (connectionLock)
            {
                if (connection == null)
                    return;
                connection.InputReportReceived -= OnInputReportReceived;
                connection.Removed -= OnRemoved;
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// Writes an output report. data[0] already holds reportId, as the HID write expects.
        /// </summary>
        public void SetHidOutput(byte reportId, byte[] data)
        {
            Connection.WriteOutputReport(data);
        }

        public bool HasUsage(int usagePage, int usage, UsageType usageType, ReportType reportType)
        {
            return Connection.HasUsage(usagePage, usage, usageType, reportType);
        }

        public void SetHidButtonOutput(int usagePage, int usage, bool value)
        {
            Connection.SetButton(ReportType.Output, usagePage, usage, value);
        }

        public void SetHidValueArrayOutput(int usagePage, int usage, byte[] value)
        {
            Connection.SetValueArray(ReportType.Output, usagePage, usage, value);
        }

        public bool GetHidButtonFeature(int usagePage, int usage)
        {
            return Connection.GetButton(ReportType.Feature, usagePage, usage);
        }

        public void SetHidButtonFeature(int usagePage, int usage, bool value)
        {
            Connection.SetButton(ReportType.Feature, usagePage, usage, value);
        }

        /// <summary>
        /// Reads the certification feature button; a collection without it is not certified. A
        /// collection opened here is closed again.
        /// </summary>
        public bool IsLyncCertified()
        {
            var oldState = IsOpen;
            if (!oldState)
                Open();
            var ret = HasUsage(TelephonyUsagePage, PhoneUsage, UsageType.Button, ReportType.Feature) &&
                      GetHidButtonFeature(TelephonyUsagePage, PhoneUsage);
            if (!oldState)
                Close();
            return ret;
        }

        public void Dispose()
        {
            Close();
        }

        private HidConnection Connection
        {
            get { return connection ?? throw new InvalidOperationException("Top level collection is not open"); }
        }

        private void OnInputReportReceived(object sender, InputReportReceivedEventArgs e)
        {
            InputReportReceived?.Invoke(this, e);
        }

        private void OnRemoved(object sender, EventArgs e)
        {
            logger.Info($"Top level collection removed ({info.DevicePath})");
            Close();
            device.TopLevelCollectionRemoved(this);
        }
    }
}
