/*
 * Drives the scanner and the HID device wrapper against the simulated bus: devices are attached
 * and detached through SimulatedUsbBus, and results arrive on other threads, so they are gathered
 * in blocking collections and taken with a five second limit.
 */
using System.Collections.Concurrent;
using System.Linq;
using Gaming.USB.GamingUsbDeviceScanner;
using Gaming.USB.GamingUsbHidDevice;
using HeadsetSimulation;
using UsbDeviceInfo;
using Xunit;

namespace Gaming.Tests
{
    /// <summary>
    /// The bus is static and shared, and xUnit runs the tests of one collection one at a time, so
    /// no other test attaches or detaches devices mid-test.
    /// </summary>
    [Collection("SimulatedUsbBus")]
    public class DongleTests
    {
        [Fact]
        public void ScannerListsAttachedDonglesAndReportsAddedAndRemovedOfItsVendorsOnly()
        {
            using (var scanner = new UsbDeviceScanner(new[] { SimulatedDongle.Vid }))
            {
                var added = new BlockingCollection<UsbHidDeviceInfo>();
                var removed = new BlockingCollection<UsbHidDeviceInfo>();
                scanner.UsbHidDeviceAdded += added.Add;
                scanner.UsbHidDeviceRemoved += removed.Add;
                scanner.Start();
                // Assert.Equal compares sequences, so the scanner must list the dongles already
                // attached in the bus's attach order.
                Assert.Equal(SimulatedUsbBus.Dongles.Select(x => x.SerialNumber), scanner.AttachedHidDevices.Select(x => x.SerialNumber));

                // Attached before the dongle: had the scanner reported it, it would be the first
                // item taken and fail the serial check, and the empty queues at the end show no
                // event came for it.
                var other = new SimulatedHidDevice(0x046D, 0xC077, "OTHER");
                SimulatedUsbBus.Attach(other);
                var dongle = SimulatedUsbBus.AttachDongle();
                Assert.True(added.TryTake(out var info, 5000));
                Assert.Equal(dongle.SerialNumber, info.SerialNumber);
                Assert.Contains(scanner.AttachedHidDevices, x => x.SerialNumber == dongle.SerialNumber);

                SimulatedUsbBus.Detach(other);
                SimulatedUsbBus.Detach(dongle);
                Assert.True(removed.TryTake(out info, 5000));
                Assert.Equal(dongle.SerialNumber, info.SerialNumber);
                Assert.DoesNotContain(scanner.AttachedHidDevices, x => x.SerialNumber == dongle.SerialNumber);
                Assert.Empty(added);
                Assert.Empty(removed);
            }
        }

        [Fact]
        public void DeviceSendsGetLinkStatusAndReceivesTheDonglesLinkStatusThenSeesItGo()
        {
            var dongle = SimulatedUsbBus.AttachDongle();
            var info = UsbHidDevices.GetAttachedDevices().Single(x => x.SerialNumber == dongle.SerialNumber);
            using (var device = new GamingUsbHidDevice(info))
            {
                var tlc = device.TopLevelCollections.OfType<IGamingTopLevelCollection>().Single(x => x.MainUsagePage == 0xFFD0);
                var reports = new BlockingCollection<byte[]>();
                var gone = new BlockingCollection<bool>();
                tlc.InputReportReceived += (sender, e) => reports.Add(e.Data);
                device.DeviceRemoved += (sender, e) => gone.Add(true);
                tlc.Open();

                // 0x03 is not LinkActive, so the dongle sends [64 03] at once; the link status
                // request is still answered while unlinked, so both reports carry 03, queued in
                // that order on the dongle's read thread.
                dongle.SetLinkStatus(0x03);
                tlc.SetHidOutput(0x64, new byte[] { 0x64, 0x00 });

                // The unsolicited status, then the reply, both padded.
                for (int i = 0; i < 2; i++)
                {
                    Assert.True(reports.TryTake(out var report, 5000));
                    Assert.Equal(new byte[] { 0x64, 0x03 }, report.Take(2));
                    Assert.Equal(SimulatedHidDevice.ReportLength, report.Length);
                }

                // Detaching queues the unplug notice on the dongle's read thread; the wrapper must
                // then raise DeviceRemoved and leave the collection closed.
                SimulatedUsbBus.Detach(dongle);
                Assert.True(gone.TryTake(out _, 5000));
                Assert.False(tlc.IsOpen);
            }
        }
    }
}
