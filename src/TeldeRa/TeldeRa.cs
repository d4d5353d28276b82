/*
 * Defines keyboard models, keyboard and mouse firmware-updater status codes, and callback
 * signatures for device insertion, removal and updater progress or status; every callback names
 * the device by its interface string.
 */
namespace TeldeRa
{
  public enum KeyboardType
  {
    Yrel,
    Durotan,
    Khadgar,
  }

  public enum KeyboardFirmwareUpdaterStatus
  {
    /// <summary>
    /// Numbering starts at 1, so a zero (default) value matches no named status.
    /// </summary>
    Start = 1,
    Success = 2,
    Failure = 3,
    ProcessCreateFailed = 4,
    StartFailed = 5,
    UpdaterNotFound = 6,
  }

  public enum MouseFirmwareUpdaterStatus
  {
    /// <summary>
    /// Shares numbers with the keyboard enum but not meanings: 3 is StartFailed here and Failure
    /// there.
    /// </summary>
    Start = 1,
    Success = 2,
    StartFailed = 3,
    FirmwareFileNotFound = 4,
    UnabelToResetToISP = 5,
    UnabelToResetToAP = 6,
    UnabelToDownloadFirmwareToDevice = 7,
  }

  public delegate void DeviceInsertedHandler(string interfaceName);

  public delegate void DeviceRemovedHandler(string interfaceName);

  public delegate void KeyboardFirmwareUpdaterProgressEventHandler(
    int progress,
    string interfaceName);

  public delegate void KeyboardFirmwareUpdaterStatusEventHandler(
    TeldeRa.KeyboardFirmwareUpdaterStatus status,
    string interfaceName);

  public delegate void MouseFirmwareUpdaterProgressEventHandler(
    int progress,
    string interfaceName);

  public delegate void MouseFirmwareUpdaterStatusEventHandler(
    TeldeRa.MouseFirmwareUpdaterStatus status,
    string interfaceName);
}
