/*
 * Represents one USB HID gaming device and routes per-usage requests to its top level collections.
 * The constructor copies identity fields from a UsbHidDeviceInfo and builds one
 * GamingTopLevelCollection per interface entry, each holding a reference back to this device. Each
 * HasUsage/Set/Get call picks the first collection whose main usage page matches. If that
 * collection is closed, the call opens it for the duration and closes it again. Removal notices
 * from collections come back through TopLevelCollectionRemoved, which raises DeviceRemoved and
 * then drops all subscribers.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UsbDeviceInfo;
using UsbHidDeviceInterface;

namespace Gaming.USB.GamingUsbHidDevice
{
    public class GamingUsbHidDevice : IUsbHidDevice, IDisposable
    {
        /// <summary>
        /// Cached answer for IsMsLyncCertified; meaningful only once hasLyncCertificationBeenRead
        /// is true.
        /// </summary>
        private bool isLyncCertified;
        private bool hasLyncCertificationBeenRead;

        #region Properties

        public string Name { get; private set; }
        public int VendorId { get; private set; }
        public int ProductId { get; private set; }
        public Version FirmwareVersion { get; private set; }
        public string SerialNumber { get; private set; }
        public String DeviceInstanceId { get; private set; }
        public bool HasGnProtocolSupport { get; private set; }

        public bool IsMsLyncCertified
        {
            get
            {
                // The device is queried at most once. With zero collections the flag is still set,
                // so the property stays false from then on.
                if (!hasLyncCertificationBeenRead)
                {
                    if (TopLevelCollections.Count > 0)
                    {
                        // Assume first TLC contains the feature report for detecting Lync certification.
                        GamingTopLevelCollection tlc = (GamingTopLevelCollection)TopLevelCollections[0];
                        isLyncCertified = tlc.IsLyncCertified();
                    }
                    hasLyncCertificationBeenRead = true;
                }
                return isLyncCertified;
            }
        }

        public ReadOnlyCollection<ITopLevelCollection> TopLevelCollections { get; private set; }

        #endregion

        #region Constructors

        public GamingUsbHidDevice(UsbHidDeviceInfo deviceInfo)
        {
            Name = deviceInfo.Name;
            VendorId = deviceInfo.VendorId;
            ProductId = deviceInfo.ProductId;
            FirmwareVersion = deviceInfo.FirmwareVersion;
            SerialNumber = deviceInfo.SerialNumber;
            DeviceInstanceId = deviceInfo.DeviceInstanceId;
            HasGnProtocolSupport = deviceInfo.IsGnProtocolSupported;
            // The list keeps the info order, so index 0 is the collection built from the first
            // interface entry, which IsMsLyncCertified relies on.
            List<ITopLevelCollection> list = new List<ITopLevelCollection>(deviceInfo.TopLevelCollections.Count);
            foreach (UsbHidDeviceInterfaceInfo tlcInfo in deviceInfo.TopLevelCollections)
            {
                var tlc = new GamingTopLevelCollection(tlcInfo, this);
                list.Add(tlc);
            }
            TopLevelCollections = new ReadOnlyCollection<ITopLevelCollection>(list);
        }

        #endregion

        public bool HasUsage(int mainUsagePage, int usagePage, int usage, UsageType usageType, ReportType reportType)
        {
            // Only the first collection with this main usage page is used; a later collection
            // sharing the same page is never reached by these methods.
            var tlc = TopLevelCollections.FirstOrDefault((x) => x.MainUsagePage == mainUsagePage);
            if (tlc != null)
            {
                // Remembering the prior state leaves the collection as the caller found it: an
                // already-open collection stays open, a closed one is opened only for this query.
                var oldState = tlc.IsOpen;
                if (!oldState)
                    tlc.Open();
                var ret = tlc.HasUsage(usagePage, usage, usageType, reportType);
                if (!oldState)
                    tlc.Close();
                return ret;
            }
            // An unknown main usage page means "no such usage" here, whereas the setter and getter
            // methods below throw instead.
            return false;
        }

        public void SetHidButtonOutput(int mainUsagePage, int usagePage, int usage, bool value)
        {
            var tlc = TopLevelCollections.FirstOrDefault((x) => x.MainUsagePage == mainUsagePage);
            // The parameter name passed matches the argument the caller got wrong, not the usage
            // page.
            if (tlc == null)
                throw new ArgumentOutOfRangeException("mainUsagePage");
            var oldState = tlc.IsOpen;
            if (!oldState)
                tlc.Open();
            tlc.SetHidButtonOutput(usagePage, usage, value);
            if (!oldState)
                tlc.Close();
        }

        public void SetHidValueArrayOutput(int mainUsagePage, int usagePage, int usage, byte[] value)
        {
            var tlc = TopLevelCollections.FirstOrDefault((x) => x.MainUsagePage == mainUsagePage);
            if (tlc == null)
                throw new ArgumentOutOfRangeException("mainUsagePage");
            var oldState = tlc.IsOpen;
            if (!oldState)
                tlc.Open();
            tlc.SetHidValueArrayOutput(usagePage, usage, value);
            if (!oldState)
                tlc.Close();
        }

       public bool GetHidButtonFeature(int mainUsagePage, int usagePage, int usage)
        {
            var tlc = TopLevelCollections.FirstOrDefault((x) => x.MainUsagePage == mainUsagePage);
            if (tlc == null)
                throw new ArgumentOutOfRangeException("mainUsagePage");
            var oldState = tlc.IsOpen;
            if (!oldState)
                tlc.Open();
            var ret = tlc.GetHidButtonFeature(usagePage, usage);
            if (!oldState)
                tlc.Close();
            return ret;
        }

        public void SetHidButtonFeature(int mainUsagePage, int usagePage, int usage, bool value)
        {
            var tlc = TopLevelCollections.FirstOrDefault((x) => x.MainUsagePage == mainUsagePage);
            if (tlc == null)
                throw new ArgumentOutOfRangeException("mainUsagePage");
            var oldState = tlc.IsOpen;
            if (!oldState)
                tlc.Open();
            tlc.SetHidButtonFeature(usagePage, usage, value);
            if (!oldState)
                tlc.Close();
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            if (obj != null)
            {
                var other = obj as GamingUsbHidDevice;
                if (other != null)
                {
                    // Serial numbers are compared only when both sides have one. For example,
                    // serials "A" and "" fall back to comparing DeviceInstanceId, so a device that
                    // reports no serial is matched by its instance id.
                    if (String.IsNullOrEmpty(this.SerialNumber) || String.IsNullOrEmpty(other.SerialNumber))
                        return this.DeviceInstanceId.Equals(other.DeviceInstanceId);
                    else
                        return this.SerialNumber.Equals(other.SerialNumber);
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Prefers the serial number, then the instance id, and uses object identity only when
            // neither is set.
            if(!String.IsNullOrEmpty(SerialNumber))
                return SerialNumber.GetHashCode();
            if(!String.IsNullOrEmpty(DeviceInstanceId))
                return DeviceInstanceId.GetHashCode();
            return base.GetHashCode();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes this instance's top level collections.
        /// </summary>
        public void Dispose()
        {
            // Locks on the collection object itself, so other code locking the same instance
            // cannot interleave with disposal.
            lock (TopLevelCollections)
            {
                foreach(var tlc in TopLevelCollections)
                    tlc.Dispose();
            }
        }
        #endregion

        public event EventHandler DeviceRemoved;
        /// <summary>
        /// Called by a collection when it is removed. Clearing the handler after invoking means
        /// subscribers are notified once, even when several collections of the same device report
        /// removal.
        /// </summary>
        internal void TopLevelCollectionRemoved(GamingTopLevelCollection tlc)
        {
            if (DeviceRemoved != null)
            {
                DeviceRemoved.Invoke(this, new EventArgs());
                DeviceRemoved = null;
            }
        }
    }
}
