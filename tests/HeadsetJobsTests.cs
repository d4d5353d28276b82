/*
 * Runs the service against the simulated bus and checks the headset calls end to end: each test
 * drives the dongle from its side (link, battery, mute, EQ button, attach and detach) and reads
 * the results through the handlers the service registered on service.Rpc, and some through the
 * HeadsetState pipe client as well. Replies come back on the dongle's own thread, so the tests
 * wait with RunningService.WaitUntil and NextRpcEvent instead of checking at once. The class joins
 * the SimulatedUsbBus collection because the bus is static.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Gaming.API.HeadsetState;
using Gaming.API.Shared;
using Gaming.Controllers.Utils;
using Gaming.Protocol.BaseProtocol;
using HeadsetSimulation;
using Xunit;

namespace Gaming.Tests
{
    [Collection("SimulatedUsbBus")]
    public class HeadsetJobsTests
    {
        [Fact]
        public void StateReadsThroughThePipeClientAndTheRemoteCallGiveTheDonglesValues()
        {
            using (var service = new RunningService())
            using (var client = new HeadsetState())
            {
                var dongle = service.Dongle;
                var cli = service.Rpc.HeadsetState;
                Assert.Equal("AW988", client.GetDeviceDescription().DeviceName);
                // A new dongle starts at status 0x01 and 3900 mV, which is what these battery
                // reads return.
                var battery = client.GetHeadsetBatteryState();
                Assert.Equal(BatteryStatus.BattOk, battery.BatteryStatus);
                // 3900 mV on the discharge curve.
                Assert.Equal(70, battery.Level);
                Assert.Equal(0, cli.GetHeadsetBatteryStatusString2(out var status, out var level));
                Assert.Equal(BatteryStatus.BattOk, status);
                Assert.Equal(70, level);

                Assert.Equal(new Version(dongle.HeadsetFirmware[0], dongle.HeadsetFirmware[1], dongle.HeadsetFirmware[2]), client.GetHeadsetFwVersion());
                Assert.Equal(new Version(dongle.DongleFirmware[0], dongle.DongleFirmware[1], dongle.DongleFirmware[2]), client.GetDongleFwVersion());
                Assert.Equal(new Version(dongle.LedEngineFirmware[0], dongle.LedEngineFirmware[1], dongle.LedEngineFirmware[2]), client.GetLedEngineFwVersion());
                Assert.Equal(ApiInformation.GetApiVersion().ToVersion(), client.GetApiVersion());
                // The strings come from the dongle's firmware bytes: headset {2,5,7}, dongle
                // {1,10,2}, and the LED engine's {3,0,4}, which the dongle answers through its
                // 0x50 request with function 05.
                Assert.Equal("2.5.7", cli.GetHeadsetFwVersionString(out var result).ToString());
                Assert.Equal("1.10.2", cli.GetDongleFwVersionString(out result).ToString());
                Assert.Equal("3.0.4", cli.GetLedEngineFwVersionString(out result).ToString());
                Assert.Equal(ApiInformation.GetApiVersion().ToString(), cli.GetApiVersionString(out result).ToString());
                Assert.Equal(DonglePresence.Present, client.GetDonglePresence());
                Assert.Equal(HeadsetPresence.Present, client.GetHeadsetPresence());
                Assert.Equal(DonglePresence.Present, cli.GetDonglePressenceString());

                // NoLink (0x0D) makes the dongle answer 59 FF to everything but the link status
                // and its own firmware, so the LED engine read below fails with HeadsetNotPresent
                // and gives null.
                dongle.SetLinkStatus(SimulatedDongle.NoLink);
                RunningService.WaitUntil(() => service.HeadsetIs(HeadsetPresence.NotPresent));
                Assert.Null(cli.GetLedEngineFwVersionString(out result));
                Assert.Equal((int)SendError.HeadsetNotPresent, result);
                // Assert.Throws needs the exact type, so the client must throw System.Exception
                // itself, not a subclass.
                Assert.Throws<Exception>(() => client.GetHeadsetFwVersion());
            }
        }

        [Fact]
        public void AFailedFirmwareReadIsReportedAndAskedAgainNextTime()
        {
            using (var service = new RunningService(linked: false))
            using (var client = new HeadsetState())
            {
                var cli = service.Rpc.HeadsetState;
                SimulatedUsbBus.Detach(service.Dongle);
                RunningService.WaitUntil(() => cli.GetDonglePressenceString() == DonglePresence.NotPresent);
                Assert.Throws<Exception>(() => client.GetDongleFwVersion());
                // The remote call gives null and a non-success code rather than throwing.
                Assert.Null(cli.GetDongleFwVersionString(out var result));
                Assert.NotEqual((int)SendError.Success, result);

                SimulatedUsbBus.Attach(service.Dongle);
                RunningService.WaitUntil(() => cli.GetDonglePressenceString() == DonglePresence.Present);
                // The dongle answers its own firmware request (68 01) whatever its link status, so
                // this read does not depend on the headset; it succeeding shows the earlier
                // failure was not kept.
                Assert.Equal("1.10.2", cli.GetDongleFwVersionString(out result).ToString());
                Assert.Equal((int)SendError.Success, result);
            }
        }

        [Fact]
        public void StateEventsReachThePipeClientTypedAndTheRemoteCallAsText()
        {
            using (var service = new RunningService())
            using (var client = new HeadsetState())
            {
                var raised = new BlockingCollection<string>();
                client.HeadsetBatteryLow += (s, e) => raised.Add($"Low {e.BatteryLevel}");
                client.HeadsetBatteryStateChanged += (s, e) => raised.Add($"Battery {e.BatteryState.BatteryStatus} {e.BatteryState.Level}");
                client.HeadsetPresenceChanged += (s, e) => raised.Add($"Headset {e.Pressence}");
                client.DonglePresenceChanged += (s, e) => raised.Add($"Dongle {e.Pressence}");
                Assert.Equal(HeadsetPresence.Present, client.GetHeadsetPresence());

                // 3600 mV is 10 % on the discharge curve.
                service.Dongle.SetBattery(0x02, 3600);
                // SetBattery(0x02, 3600) sent the report [67 02 01 68], 3600 mV as 360 tens in two
                // bytes; it yields two HeadsetBattery events whose order the test does not rely
                // on, hence the Contains checks.
                var battery = new[] { service.NextRpcEvent("HeadsetBattery"), service.NextRpcEvent("HeadsetBattery") };
                Assert.Contains(battery, e => e.StartsWith("HeadsetBatteryLow ") && e.EndsWith("Level: 10%"));
                Assert.Contains(battery, e => e.StartsWith("HeadsetBatteryStateChanged ") && e.EndsWith("Level: 10%"));
                service.Dongle.SetLinkStatus(SimulatedDongle.NoLink);
                Assert.Equal(HeadsetPresence.NotPresent, Parse<HeadsetPresence>(service.NextRpcEvent("HeadsetPresenceChanged")));
                SimulatedUsbBus.Detach(service.Dongle);
                Assert.Equal(DonglePresence.NotPresent, Parse<DonglePresence>(service.NextRpcEvent("DonglePresenceChanged")));

                var expected = new[] { "Low 10", $"Battery {BatteryStatus.Low} 10", $"Headset {HeadsetPresence.NotPresent}", $"Dongle {DonglePresence.NotPresent}" };
                // Each of the four pipe events gets up to five seconds; a missing one becomes
                // "none" so the comparison fails showing the list, and both sides are sorted so
                // their order does not matter.
                var received = expected.Select(_ => raised.TryTake(out var one, 5000) ? one : "none").ToArray();
                Assert.Equal(expected.OrderBy(e => e), received.OrderBy(e => e));
            }
        }

        [Fact]
        public void MicMuteIsSetAndReadAndAHeadsetMuteChangeIsRaised()
        {
            using (var service = new RunningService())
            {
                var audio = service.Rpc.HeadsetAudio;
                // 8 is hard mute from the headset's own switch; the service's event text names it
                // HardMute.
                service.Dongle.ChangeMicMute(8);
                Assert.Equal("MuteChanged HardMute", service.NextRpcEvent("MuteChanged"));

                // Setting sends 5C 02, which the dongle stores as 4 (soft mute) for any non-zero
                // value and 0 otherwise, so true waits for 4, not 8.
                foreach (var mute in new[] { false, true })
                {
                    Assert.Equal(SendError.NoError, audio.SetHeadsetMicMute(mute));
                    RunningService.WaitUntil(() => service.Dongle.MicMute == (mute ? 4 : 0));
                    Assert.Equal(SendError.NoError, audio.GetHeadsetMicMute(out var state));
                    // The read gives the dongle's raw mute byte.
                    Assert.Equal(service.Dongle.MicMute, state);
                }
            }
        }

        [Fact]
        public void SidetoneGainIsSetAndRead()
        {
            using (var service = new RunningService())
            {
                var audio = service.Rpc.HeadsetAudio;
                // -6 travels as the byte 0xFA and is cast back to sbyte by the dongle, so a
                // negative gain must come through unchanged.
                foreach (var gain in new[] { -6, 4 })
                {
                    Assert.Equal((int)SendError.NoError, audio.SetHeadsetSidetoneGain(gain));
                    RunningService.WaitUntil(() => service.Dongle.SidetoneGain == gain);
                    Assert.Equal(SendError.NoError, audio.GetHeadsetSidetoneGain(out var read));
                    Assert.Equal(gain, read);
                }

                service.Dongle.SetLinkStatus(SimulatedDongle.NoLink);
                RunningService.WaitUntil(() => service.HeadsetIs(HeadsetPresence.NotPresent));
                // Refused while unlinked: the dongle keeps 4, the last gain set in the loop.
                Assert.Equal((int)SendError.HeadsetNotPresent, audio.SetHeadsetSidetoneGain(2));
                Assert.Equal(4, service.Dongle.SidetoneGain);
            }
        }

        [Fact]
        public void PowerSavingsModeIsSetAndRead()
        {
            using (var service = new RunningService())
            {
                var control = service.Rpc.HeadsetControl;
                foreach (var mode in new[] { 10, 60 })
                {
                    Assert.Equal(SendError.NoError, control.SetPowerSavingsMode(mode));
                    RunningService.WaitUntil(() => service.Dongle.PowerSavingsMode == mode);
                    Assert.Equal(SendError.NoError, control.GetPowerSavingsMode(out var read));
                    Assert.Equal(mode, read);
                }

                service.Dongle.SetLinkStatus(SimulatedDongle.NoLink);
                RunningService.WaitUntil(() => service.HeadsetIs(HeadsetPresence.NotPresent));
                // Without a link the protocol refuses the read.
                Assert.Equal(SendError.NoDevice, control.GetPowerSavingsMode(out var unread));
                // The out value is left at 0 when the read fails.
                Assert.Equal(0, unread);
            }
        }

        [Fact]
        public void ResetUserSettingsBringsBackTheDefaults()
        {
            using (var service = new RunningService())
            {
                service.Rpc.HeadsetControl.SetPowerSavingsMode(10);
                service.Rpc.HeadsetAudio.SetHeadsetSidetoneGain(5);
                service.Rpc.HeadsetAudio.SetHeadsetMicMute(true);
                // Waiting for all three values makes sure the reset is not checked against
                // settings still in flight.
                RunningService.WaitUntil(() => service.Dongle.MicMute == 4 && service.Dongle.SidetoneGain == 5 && service.Dongle.PowerSavingsMode == 10);

                // The dongle's STM8 0B reset only restores the LED controller's settings, such as
                // power savings 30, while sidetone and mic mute return to 0 only by 5E
                // (ReloadDefaults); these checks thus need both requests to be sent.
                Assert.Equal(SendError.NoError, service.Rpc.HeadsetControl.ResetUserSettings());
                Assert.Equal(SendError.NoError, service.Rpc.HeadsetControl.GetPowerSavingsMode(out var mode));
                Assert.Equal(30, mode);
                Assert.Equal(SendError.NoError, service.Rpc.HeadsetAudio.GetHeadsetSidetoneGain(out var gain));
                Assert.Equal(0, gain);
                Assert.Equal(0, service.Dongle.MicMute);
            }
        }

        [Fact]
        public void EqualizerControlIsSentAgainOnReconnectAndTheEqButtonIsRaised()
        {
            using (var service = new RunningService())
            {
                service.Rpc.HeadsetEqualizer.SetEqualizerApplicationHasControl();
                // The choice reaches the dongle as request 5A with the EqualizerControl value as
                // its byte.
                RunningService.WaitUntil(() => service.Dongle.EqualizerControl == (byte)EqualizerControl.ApplicationHasControl);
                service.Dongle.SetLinkStatus(SimulatedDongle.NoLink);
                RunningService.WaitUntil(() => service.HeadsetIs(HeadsetPresence.NotPresent));

                // Without a link the choice waits; the reconnect sends it.
                service.Rpc.HeadsetEqualizer.SetEqualizerHeadsetHasControl();
                // Unlinked, the dongle still holds ApplicationHasControl, since a 5A sent now
                // would be refused with 59 FF and not stored; the reconnect's [64 01] report is
                // what must make the service send the new choice.
                Assert.Equal((byte)EqualizerControl.ApplicationHasControl, service.Dongle.EqualizerControl);
                service.Dongle.SetLinkStatus(SimulatedDongle.LinkActive);
                RunningService.WaitUntil(() => service.Dongle.EqualizerControl == (byte)EqualizerControl.HeadsetHasControl);

                service.Dongle.PressEqButton(1);
                // PressEqButton(1) sends [66 02 01]; 1 is PcEqUnlock.
                Assert.Equal("EqButtonPressed PcEqUnlock", service.NextRpcEvent("EqButtonPressed"));
            }
        }

        /// <summary>
        /// Takes the word after the event name, as in "MuteChanged HardMute"; Enum.Parse throws if
        /// that word names no member of T.
        /// </summary>
        private static T Parse<T>(string raised)
        {
            return (T)Enum.Parse(typeof(T), raised.Split(' ')[1]);
        }
    }
}
