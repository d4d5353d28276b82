/*
 * Exposes a device's identity, model, VID/PID strings, integer capability values and untyped
 * metadata as read-only properties.
 */
using System;

namespace TeldeRa
{
  public interface IDeviceRegisterInfo
  {
    Guid Id { get; }

    string Description { get; }

    string Model { get; }

    string PID { get; }

    string VID { get; }

    int DeviceType { get; }

    int SupportedInterfaces { get; }

    int SupportedKeyboardLayout { get; }

    object MeteData { get; }
  }
}
