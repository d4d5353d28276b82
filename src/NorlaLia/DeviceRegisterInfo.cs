/*
 * Supplies device identification read from an embedded metadata resource named in the constructor.
 * Every property except Id forwards a field of the loaded DeviceInfo, and MeteData returns the
 * whole metadata object.
 */
using NorlaLia_Common;
using NorlaLia_Metadata.Classes;
using NorlaLia_Metadata.Helper;
using System;

namespace NorlaLia
{
    public class DeviceRegisterInfo : IDeviceRegisterInfo
    {
        private DeviceMetadata _deviceMetadata;

        public int SupportedInterfaces
        {
            get
            {
                return _deviceMetadata.DeviceInfo.SupportedInterfaces;
            }
        }

        public int DeviceType
        {
            get
            {
                return _deviceMetadata.DeviceInfo.DeviceType;
            }
        }

        public string VID
        {
            get
            {
                return _deviceMetadata.DeviceInfo.VID;
            }
        }

        public string PID
        {
            get
            {
                return _deviceMetadata.DeviceInfo.PID;
            }
        }

        public string Model
        {
            get
            {
                return _deviceMetadata.DeviceInfo.Model;
            }
        }

        /// <summary>
        /// Description exposes the metadata's Name field.
        /// </summary>
        public string Description
        {
            get
            {
                return _deviceMetadata.DeviceInfo.Name;
            }
        }

        /// <summary>
        /// Fixed identifier that does not come from the metadata; Guid.Parse builds a new value on
        /// each read.
        /// </summary>
        public Guid Id
        {
            get
            {
                return Guid.Parse("{2DDD0AA9-AE30-4D63-AEF4-9E3253BD4D49}");
            }
        }

        public int SupportedKeyboardLayout
        {
            get
            {
                return _deviceMetadata.DeviceInfo.SupportedKeyboardLayout;
            }
        }

        public object MeteData
        {
            get
            {
                return _deviceMetadata;
            }
        }

        /// <summary>
        /// Loads the metadata once per instance; a null result throws, so every property can
        /// dereference _deviceMetadata without checks.
        /// </summary>
        public DeviceRegisterInfo()
        {
            _deviceMetadata = DeviceMetadataReader.ReadFromResource("0x00A5_Guldan");
            if (_deviceMetadata == null)
            {
                throw new ApplicationException("Device metedata not found");
            }
        }
    }
}
