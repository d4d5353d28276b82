/*
 * These tests start the whole service through RunningService, or wire the same protocol chain by
 * hand, over a dongle on the simulated USB bus. They check that the main controller initializes
 * the headset link, lets a second dongle take over, and restores equalizer control after suspend
 * and resume. Each step acts through the remote-call wrapper, the controller or the simulated
 * dongle. It then polls the dongle's state or the wrapper until the expected value shows up or the
 * wait times out.
 */
using Gaming.API.Shared;
using Gaming.Controllers.HeadsetEqualizerController;
using Gaming.Controllers.MainController;
using Gaming.Controllers.Shared;
using Gaming.Controllers.Utils;
using Gaming.IPC.Server;
using Gaming.Protocol.HidGamingProtocol;
using Gaming.USB.GamingUsbDeviceScanner;
using HeadsetSimulation;
using Microsoft.Win32;
using Xunit;

namespace Gaming.Tests
{
    /// <summary>
    /// xUnit runs test classes in one collection one after another, so these tests never use the
    /// shared simulated bus at the same time as other classes in that collection.
    /// </summary>
    [Collection("SimulatedUsbBus")]
    public class MainControllerTests
    {
        [Fact]
        public void LinkInitializationFillsTheInitialValuesAndSendsTheQueuedEqualizerControl()
        {
            // With linked false, RunningService sets the dongle to NoLink before the controller
            // starts and does not wait for a headset, so what follows happens with no link.
            using (var service = new RunningService(linked: false))
            {
                service.Dongle.HeadsetFirmware = new byte[] { 4, 2, 1 };
                // With no link, the request is held back: the dongle still reads 0 right after it.
                service.Rpc.HeadsetEqualizer.SetEqualizerApplicationHasControl();
                Assert.Equal(0, service.Dongle.EqualizerControl);

                // Turning the link on starts link initialization; waiting for Present makes sure
                // it has finished before the checks.
                service.Dongle.SetLinkStatus(SimulatedDongle.LinkActive);
                RunningService.WaitUntil(() => service.HeadsetIs(HeadsetPresence.Present));

                // The control value queued before the link came up reached the dongle during
                // initialization.
                Assert.Equal((byte)EqualizerControl.ApplicationHasControl, service.Dongle.EqualizerControl);
                // The firmware bytes 4, 2, 1 set above are read back as the dotted string "4.2.1".
                Assert.Equal("4.2.1", service.Rpc.HeadsetState.GetHeadsetFwVersionString(out var result).ToString());
                Assert.Equal(0, result);
                // The dongle and LED engine versions are never set in this test, so they come from
                // the simulated dongle itself.
                Assert.Equal("1.10.2", service.Rpc.HeadsetState.GetDongleFwVersionString(out result).ToString());
                Assert.Equal("3.0.4", service.Rpc.HeadsetState.GetLedEngineFwVersionString(out result).ToString());
            }
        }

        [Fact]
        public void ControllerBuiltFromInjectedPartsFindsTheDongleAndInitializesTheLink()
        {
            // Any dongle left on the bus would also match the scanner, so all are removed first.
            foreach (var attached in SimulatedUsbBus.Dongles)
            {
                SimulatedUsbBus.Detach(attached);
            }
            SimulatedUsbBus.AttachDongle();
            var systemState = new SystemState();
            // The HID layer starts with a null device.
            var hidProtocol = new HidGamingProtocol(systemState, null);
            // Same layering as the service: the HID protocol, wrapped in flow control with a
            // command queue over it, wrapped in turn in the state-handled protocol that shares
            // systemState.
            var protocol = new StateHandledGamingProtocol(new FlowControlledGamingProtocol(hidProtocol, new CommandQueue(hidProtocol)), systemState);
            var equalizer = new HeadsetEqualizerController("D462D57E-1358-4D23-BBDB-68B8FACE4A8D", protocol, systemState);

            // The scanner is limited to the simulated dongle's vendor id.
            using (var controller = new MainController(protocol, systemState, new GamingSystemInformation(),
                new UsbDeviceScanner(new[] { SimulatedDongle.Vid }), new ServerCollection(), new MethodHandler(), equalizer))
            {
                // The shared systemState is the only place the test can see that initialization
                // has run.
                RunningService.WaitUntil(() => systemState.HasInitializedLink);
                Assert.True(controller.HasDevice);
            }
        }

        [Fact]
        public void SecondDongleIsWarnedAboutAndTakesOverWhenTheFirstIsUnplugged()
        {
            using (var service = new RunningService())
            {
                var second = SimulatedUsbBus.AttachDongle();
                // A distinct headset firmware tells the second dongle's headset apart from the
                // first one's.
                second.HeadsetFirmware = new byte[] { 9, 9, 9 };
                // The event string is the event name, a space, and the event text, and it must
                // match exactly.
                Assert.Equal("DongleWarningEvent  ", service.NextRpcEvent("DongleWarningEvent"));

                SimulatedUsbBus.Detach(service.Dongle);
                // Each change is raised on a task of its own, so the two may arrive in either order.
                var changes = new[] { service.NextRpcEvent("DonglePresenceChanged"), service.NextRpcEvent("DonglePresenceChanged") };
                // Removing the first dongle raises NotPresent, and the second dongle taking over
                // raises Present.
                Assert.Contains(changes, raised => ParsePresence(raised) == DonglePresence.NotPresent);
                Assert.Contains(changes, raised => ParsePresence(raised) == DonglePresence.Present);
                RunningService.WaitUntil(() => service.HeadsetIs(HeadsetPresence.Present));

                // Reading "9.9.9" shows the service now talks to the second dongle's headset.
                Assert.Equal("9.9.9", service.Rpc.HeadsetState.GetHeadsetFwVersionString(out var result).ToString());
            }
        }

        [Fact]
        public void ResumeRestoresTheEqualizerControlSavedAtSuspendAndSendsIt()
        {
            using (var service = new RunningService())
            {
                service.Rpc.HeadsetEqualizer.SetEqualizerApplicationHasControl();
                RunningService.WaitUntil(() => service.Dongle.EqualizerControl == (byte)EqualizerControl.ApplicationHasControl);
                // The controller's handler is called directly; at Suspend the application holds
                // control, and that is the value expected back after Resume.
                service.Controller.OnPowerModeChanged(null, new PowerModeChangedEventArgs(PowerModes.Suspend));

                // Waiting for the headset value to reach the dongle means the check after Resume
                // cannot pass on the earlier value.
                service.Rpc.HeadsetEqualizer.SetEqualizerHeadsetHasControl();
                RunningService.WaitUntil(() => service.Dongle.EqualizerControl == (byte)EqualizerControl.HeadsetHasControl);

                service.Controller.OnPowerModeChanged(null, new PowerModeChangedEventArgs(PowerModes.Resume));
                // Resume sends the value saved at Suspend again, overwriting HeadsetHasControl.
                RunningService.WaitUntil(() => service.Dongle.EqualizerControl == (byte)EqualizerControl.ApplicationHasControl);
            }
        }

        /// <summary>
        /// Takes text such as "DonglePresenceChanged Present", splits it on spaces and parses the
        /// second token; Enum.Parse throws on a name it does not know.
        /// </summary>
        private static DonglePresence ParsePresence(string raised)
        {
            return (DonglePresence)System.Enum.Parse(typeof(DonglePresence), raised.Split(' ')[1]);
        }
    }
}
