/*
 * These tests drive the protocol chain directly over one simulated dongle. The constructor wires
 * SystemState and SendHelper, gives the chain the dongle's HID device, and waits until a headset
 * is present. The tests then send get and set commands through the Get and Set helpers and read
 * the dongle's state. They also check link loss, unsolicited battery reports, a reply that arrives
 * during its own write, and the result object. xUnit builds a new instance for each test, so each
 * test gets a fresh dongle and a fresh SystemState.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Gaming.API.Shared;
using Gaming.Controllers.MainController;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using Gaming.Protocol.HidGamingProtocol;
using Gaming.USB.GamingUsbHidDevice;
using HeadsetSimulation;
using UsbDeviceInfo;
using Xunit;

namespace Gaming.Tests
{
    /// <summary>
    /// The protocol chain as MainController builds it, over one fresh linked simulated dongle,
    /// sending through SendHelper as the controllers do.
    /// </summary>
    [Collection("SimulatedUsbBus")]
    public class ProtocolTests
    {
        private readonly SimulatedDongle dongle;
        /// <summary>
        /// One SystemState is shared by the static SendHelper, the protocol chain and the link
        /// initialization callback.
        /// </summary>
        private readonly SystemState systemState = new SystemState();
        private readonly StateHandledGamingProtocol protocol;
        /// <summary>
        /// Holds whatever the link initialization callback read, so the link test can check it
        /// afterwards.
        /// </summary>
        private object initializationFirmware;

        public ProtocolTests()
        {
            foreach (var attached in SimulatedUsbBus.Dongles)
            {
                SimulatedUsbBus.Detach(attached);
            }
            dongle = SimulatedUsbBus.AttachDongle();

            // The wiring of MainController's constructor.
            ThreadPool.SetMinThreads(64, 64);
            // SendHelper.DeviceState is static, so each new instance points it at its own
            // systemState.
            SendHelper.DeviceState = systemState;
            // The lambda reads the protocol field when it runs, not when it is created, so it only
            // works once protocol has been assigned below.
            systemState.HeadsetLinkInitialization = () =>
                initializationFirmware = SendHelper.SendSystem<FwVersion>(new GetHeadsetFwVersionCommand(), protocol).Data;
            var hidProtocol = new HidGamingProtocol(systemState, null);
            protocol = new StateHandledGamingProtocol(
                new FlowControlledGamingProtocol(hidProtocol, new CommandQueue(hidProtocol)), systemState);
            systemState.SetHasHidDevice(true);
            // Single picks the HID device whose serial number matches this dongle and throws if
            // none or more than one match.
            protocol.SetHidDevice(new GamingUsbHidDevice(
                UsbHidDevices.GetAttachedDevices().Single(x => x.SerialNumber == dongle.SerialNumber)));
            // A first reply that timed out still links the headset when it comes in late, as an event.
            RunningService.WaitUntil(() => systemState.HeadsetPresence == HeadsetPresence.Present);
        }

        [Fact]
        public void EachGetCommandGivesTheValueTheDongleHolds()
        {
            dongle.DongleFirmware = new byte[] { 1, 2, 3 };
            dongle.HeadsetFirmware = new byte[] { 4, 5, 6 };
            dongle.LedEngineFirmware = new byte[] { 7, 8, 9 };
            // Battery status code 5 is read back as Charging and 4120 as the voltage; mic mute
            // code 8 on the next line is read back as HardMute.
            dongle.SetBattery(5, 4120);
            dongle.ChangeMicMute(8);

            Assert.Equal(LinkStatus.LinkActive, Get(new GetLinkStatusCommand()));
            Assert.Equal("1.2.3", Get(new GetDongleFwVersionCommand()).ToString());
            Assert.Equal("4.5.6", Get(new GetHeadsetFwVersionCommand()).ToString());
            Assert.Equal("7.8.9", Get(new GetLedEngineFwVersionCommand()).ToString());
            var battery = (HeadsetBatteryInfo)Get(new GetHeadsetBatteryInfoCommand());
            Assert.Equal(BatteryStatus.Charging, battery.BatteryStatus);
            Assert.Equal(4120, battery.Voltage);
            Assert.Equal(MicMuteState.HardMute, Get(new GetHeadsetMicMuteCommand()));
            Assert.Equal(MicMuteState.HardMute, ((MicState)Get(new GetHeadsetMicStateCommand())).MuteState);
            // The values checked from here on are never set in this test, so they are the
            // simulated dongle's own.
            Assert.Equal(0, Get(new GetHeadsetMicGainCommand()));
            Assert.Equal(0, Get(new GetHeadsetSidetoneGainCommand()));
            Assert.Equal(-10, Get(new GetHeadsetMasterVolumeCommand()));
            var mix = (RegChatMixStatus)Get(new GetHeadsetChatMixStatusCommand());
            Assert.Equal(0x64, mix.InGameMixLevel);
            Assert.Equal(0x64, mix.ChatMixLevel);
            Assert.Equal((byte)0xFF, Get(new GetBrightnessCommand()));
            Assert.Equal(30, Get(new GetPowerSavingsModeCommand()));
            Assert.True(((HeadsetSettings)Get(new GetSettingsCommand())).LedsEnabled);
            var animation = (RawAnimation)Get(new GetLedAnimationCommand());
            Assert.Equal(0x33, animation.Zone);
            Assert.Equal((byte)AnimationType.SingleColor, animation.AnimationType);
            Assert.Equal(0xFF, animation.ColorA.Blue);
        }

        [Fact]
        public void EachSetCommandChangesTheDongleAndResetAndReloadPutTheDefaultsBack()
        {
            Set(new SetEqualizerControlCommand(EqualizerControl.ApplicationHasControl), () => dongle.EqualizerControl == 1);
            Set(new SetHeadsetMicGainCommand(-5), () => dongle.MicGain == -5);
            Set(new SetHeadsetMicMuteCommand(true), () => dongle.MicMute == 4);
            Set(new SetHeadsetSidetoneGainCommand(6), () => dongle.SidetoneGain == 6);
            Set(new SetBrightnessCommand(0x40, false), () => dongle.Brightness == 0x40);
            // The brightness set with true is undone by the restore on the next line, which puts
            // back 0x40, the last value set with false.
            Set(new SetBrightnessCommand(0x10, true), () => dongle.Brightness == 0x10);
            Set(new SetRestoredCommand(restoreAnimation: false, restoreBrightness: true), () => dongle.Brightness == 0x40);
            Set(new SetPowerSavingsModeCommand(10), () => dongle.PowerSavingsMode == 10);
            // LedsEnabled false shows up on the dongle as a settings flags value of 1.
            Set(new SetSettingsCommand(new HeadsetSettings { LedsEnabled = false }), () => dongle.SettingsFlags == 1);
            // Zone 0x11 is stored as dongle zone 0, in the form: type 2, colour A red, colour B
            // green, 4, then 0. The single LED set to zone 0x22 lands in slot 1.
            Set(new SetLedAnimationCommand(0x11, 4, AnimationType.Breathing, new LedColor(255, 0, 0), new LedColor(0, 255, 0), false),
                () => dongle.ZoneAnimation(0).SequenceEqual(new byte[] { 2, 255, 0, 0, 0, 255, 0, 4, 0 }));
            Set(new SetLedCommand(0x22, new LedColor(255, 0, 255)),
                () => dongle.LastSetLed(1)?.SequenceEqual(new byte[] { 255, 0, 255 }) == true);

            // Reset puts back brightness 0xFF, power saving 30, flags 0 and a single-colour
            // animation; reload then clears mic gain, mute and sidetone.
            Set(new ResetUserSettingsCommand(), () => dongle.Brightness == 0xFF && dongle.PowerSavingsMode == 30
                && dongle.SettingsFlags == 0 && dongle.ZoneAnimation(0)[0] == (byte)AnimationType.SingleColor);
            Set(new ReloadDefaultSettingsCommand(), () => dongle.MicGain == 0 && dongle.MicMute == 0 && dongle.SidetoneGain == 0);
        }

        [Fact]
        public void LinkedDongleRunsTheLinkInitializationAndItsNoLinkReportDropsTheLink()
        {
            Assert.True(systemState.HasLink);
            Assert.True(systemState.HasInitializedLink);
            Assert.Equal(HeadsetPresence.Present, systemState.HeadsetPresence);
            // "2.5.7" is the dongle's own headset firmware, read by the initialization callback
            // during the constructor.
            Assert.Equal("2.5.7", initializationFirmware?.ToString());

            // This input report drops the link, and both the initialized flag and headset presence
            // follow it.
            dongle.SendInputReport(0x59, 0xFF);
            RunningService.WaitUntil(() => !systemState.HasLink);
            Assert.False(systemState.HasInitializedLink);
            Assert.Equal(HeadsetPresence.NotPresent, systemState.HeadsetPresence);
        }

        [Fact]
        public void UnsolicitedBatteryReportReachesListenersAsABatteryEvent()
        {
            // Events come in on another thread, so a BlockingCollection hands them to the test.
            var events = new BlockingCollection<GamingEvent>();
            protocol.GamingEventReceived += (sender, args) => events.Add(args.GamingEvent);

            dongle.SetBattery(2, 3500);
            GamingEvent battery;
            // Events of other types are skipped; each wait for the next event lasts up to 10
            // seconds.
            do
            {
                Assert.True(events.TryTake(out battery, 10000), "No battery event");
            } while (battery.EventType != GamingEventType.BatteryStatus);

            var info = (HeadsetBatteryInfo)battery.Data;
            // Status code 2 is read back as Lowbat.
            Assert.Equal(BatteryStatus.Lowbat, info.BatteryStatus);
            Assert.Equal(3500, info.Voltage);
        }

        [Fact]
        public void HidProtocolTakesAReplyThatComesWithinItsWriteAndDisposesWithOrWithoutADevice()
        {
            // The "QUICK" prefix keeps its serial number apart from the dongle the constructor
            // attached, so Single finds exactly one device.
            var quick = new DongleAnsweringWithinTheWrite("QUICK" + dongle.SerialNumber);
            SimulatedUsbBus.Attach(quick);
            var hidProtocol = new HidGamingProtocol(systemState, new GamingUsbHidDevice(
                UsbHidDevices.GetAttachedDevices().Single(x => x.SerialNumber == quick.SerialNumber)));

            var result = hidProtocol.SendGamingGetCommand(new GetHeadsetFwVersionCommand(), false);

            Assert.False(result.HasError, result.ToString());
            Assert.Equal("2.5.7", result.Data?.ToString());
            // Disposing must work both for a protocol that holds a device and for one built
            // without a device.
            hidProtocol.Dispose();
            new HidGamingProtocol(systemState).Dispose();
        }

        [Fact]
        public void Stm8SuccessCodeLeavesTheResultSuccessful()
        {
            var result = new SetProtocolResult();

            // Setting NoError and then success leaves the result with no error and the SendSucces
            // state.
            result.SetError(Stm8ErrorCode.NoError);
            result.SetSuccess();

            Assert.False(result.HasError);
            Assert.Equal(SendState.SendSucces, result.State);
        }

        /// <summary>
        /// Sends through SendHelper as controllers do and fails with the command's type name if the
        /// result has an error; otherwise it returns the reply data, untyped.
        /// </summary>
        private object Get(IGamingGetCommand command)
        {
            var result = SendHelper.Send<object>(command, protocol);
            Assert.False(result.ProtocolResult.HasError, $"{command.GetType().Name}: {result.ProtocolResult}");
            return result.Data;
        }

        /// <summary>
        /// Succeeding at the send is not enough: the change may reach the dongle after the send
        /// returns, so the dongle is polled until changed holds.
        /// </summary>
        private void Set(IGamingSetCommand command, Func<bool> changed)
        {
            Assert.False(SendHelper.Send(command, protocol).ProtocolResult.HasError);
            RunningService.WaitUntil(changed);
        }

        /// <summary>
        /// Its replies reach the host while the write that asked for them has not yet returned.
        /// </summary>
        private class DongleAnsweringWithinTheWrite : SimulatedDongle
        {
            public DongleAnsweringWithinTheWrite(string serialNumber) : base(serialNumber)
            {
            }

            /// <summary>
            /// The base call handles the request, and then the write stays busy for 50 ms, so its
            /// reply is already at the host before the write returns.
            /// </summary>
            protected internal override void OnOutputReport(byte[] request)
            {
                base.OnOutputReport(request);
                Thread.Sleep(50);
            }
        }
    }
}
