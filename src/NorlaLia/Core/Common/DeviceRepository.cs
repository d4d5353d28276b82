/*
 * Keeps the list of device slots in step with hardware discovery. Insert reports for interfaces
 * that DetectDevice accepts fill a disconnected slot or add a new one. Removal reports clear the
 * slot's interface name but leave the slot in the list, so the list only grows. Devices marked as
 * being in a firmware update keep their slot when removal is reported.
 */
using SOLRATRA.FX.Core.Common;
using SOLRATRA.FX.Core.Constant;
using NorlaLia.Core.Device;
using NorlaLia.Core.Lighting;
using NorlaLia.Core.Macro;
using NorlaLia_Common;
using NorlaLia_Metadata.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace NorlaLia.Core.Common
{
    public class DeviceRepository : IDeviceRepository
    {
        public IList<IDeviceManager> Devices => _devices;
        public event OnNotificationEvent DeviceConnected;
        public event OnNotificationEvent DeviceDisconnected;

        List<IDeviceManager> _devices = new List<IDeviceManager>();
        Dictionary<string, IDeviceManager> _firmwareUpdateInProcessDevices = new Dictionary<string, IDeviceManager>();
 
        /// <summary>
        /// Handlers are attached before Initialize and ForceDiscover, so insertions reported by
        /// that first discovery reach them. When nothing is found, addDevice(null) adds one
        /// disconnected slot, so Devices holds at least one entry after construction.
        /// </summary>
        public DeviceRepository()
        {
            DeviceDiscovery.DeviceInserted += DeviceDiscovery_DeviceInserted;
            DeviceDiscovery.DeviceRemoved += DeviceDiscovery_DeviceRemoved;

            DeviceDiscovery.Initialize();
            DeviceDiscovery.ForceDiscover();

            if (_devices.Count == 0)
            {
                addDevice(null);
            }
        }

        private void DeviceDiscovery_DeviceRemoved(string interfaceName)
        {
            lock (this)
            {
                // Because there can be other control applications working on the device no need to close the device.
                // The device is likley rebooted for updating the firmware.
                if (_firmwareUpdateInProcessDevices.ContainsKey(interfaceName.ToUpper()))
                {
                    return;
                }

                removeDevice(interfaceName);
            }
        }

        private void DeviceDiscovery_DeviceInserted(string interfaceName)
        {
            if (!DetectDevice.isOurDevice(interfaceName))
            {
                return;
            }

            lock (this)
            {
                addDevice(interfaceName);
            }
        }

        private void addDevice(string interfaceName)
        {
            // Names are compared upper-cased, so "abc" and "ABC" count as the same interface. A
            // repeat insertion does nothing and raises no event.
            if (_devices.FirstOrDefault(d => (d as DeviceManager)?.InterfaceName?.ToUpper() == interfaceName?.ToUpper()) == null)
            {
                // A disconnected slot is reused before a new one is made. Example: the placeholder
                // slot with Instance 0 from the constructor takes the first real device, and a
                // second device gets a new slot with Instance 1.
                DeviceManager device = _devices.FirstOrDefault(d => !d.IsConnected) as DeviceManager;
                bool isNewDevice = false;
                if (device == null)
                {
                    device = new DeviceManager(this, _devices.Count);
                    isNewDevice = true;
                }

                if (interfaceName != null)
                {
                    device.InterfaceName = interfaceName;
                }

                if (isNewDevice)
                {
                    _devices.Add(device);
                }
                // Raised for every slot filled, including the disconnected placeholder made by the
                // constructor.
                DeviceConnected?.Invoke(this);
                UpdateChacker.Start();
            }
        }

        private void removeDevice(string interfaceName)
        {
            DeviceManager device = _devices.FirstOrDefault(d => (d as DeviceManager)?.InterfaceName?.ToUpper() == interfaceName.ToUpper()) as DeviceManager;
            if (device != null)
            {
                // Clearing InterfaceName disconnects the slot and leaves it in the list for
                // addDevice to reuse.
                device.InterfaceName = null;
                DeviceDisconnected?.Invoke(this);
            }
        }
        
        internal void MarkDeviceForFirmwareUpdateProcess(DeviceManager deviceManager)
        {
            if (deviceManager != null)
            {
                lock (this)
                {
                    // Keyed by the upper-cased interface name; marking the same device twice keeps
                    // one entry.
                    _firmwareUpdateInProcessDevices[deviceManager.InterfaceName.ToUpper()] = deviceManager;
                }
            }
        }

        internal void UnmarkDeviceForFirmwareUpdateProcess(DeviceManager deviceManager, bool forceRemoveAndDiscover)
        {
            if (deviceManager != null)
            {
                lock (this)
                {
                    if (_firmwareUpdateInProcessDevices.ContainsKey(deviceManager.InterfaceName.ToUpper()))
                    {
                        _firmwareUpdateInProcessDevices.Remove(deviceManager.InterfaceName.ToUpper());
                        // With forceRemoveAndDiscover, the slot is disconnected and discovery runs
                        // again, so the rebooted device is found and added afresh.
                        if (forceRemoveAndDiscover)
                        {
                            removeDevice(deviceManager.InterfaceName);
                            DeviceDiscovery.ForceDiscover();
                        }
                    }
                }
            }
        }
    }
}
