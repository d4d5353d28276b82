/*
 * Declares read-only device description properties: a Guid identifier, text fields, DeviceType, an
 * integer of supported interfaces and a keyboard layout.
 */
using SOLRATRA.FX.Core.Constant;
using System;

namespace Gaming.API.Shared.RenreRa
{
    public interface IDeviceRegisterInfo
    {
        Guid Id { get; }
        string Description { get; }
        string Model { get; }
        string PID { get; }
        string VID { get; }
        DeviceType DeviceType { get; }
        int SupportedInterfaces { get; }
        KeyboardLayout SupportedKeyboardLayout { get; }
    }
}
