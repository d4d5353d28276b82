/*
 * Extends the top level collection contract with raw output reports and an input report event.
 */
using UsbHidDeviceInterface;

namespace Gaming.USB.GamingUsbHidDevice
{
    public interface IGamingTopLevelCollection : ITopLevelCollection, System.IDisposable
    {
        event System.EventHandler<InputReportReceivedEventArgs> InputReportReceived;
        void SetHidOutput(byte reportId, byte[] data);
    }
}
