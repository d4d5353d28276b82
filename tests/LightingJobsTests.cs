/*
 * Drives a RunningService through its GalraLix, GameSettings, HeadsetLighting and RenreRa pipes
 * and checks what reaches the simulated dongle. That includes colours, zone animations, brightness
 * and settings flags, along with replies, events and the error each pipe names. Sets are answered
 * once queued, so Shows polls the dongle until it matches, while reads and refusals are checked at
 * once. Events must be subscribed with Events before the call that raises them, and NextEvent
 * takes them in arrival order. The collection attribute puts these tests in one xUnit collection,
 * so they run one at a time.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using Gaming.API.Shared.RenreRa;
using Gaming.Controllers.Utils;
using Gaming.Device.Devices;
using Gaming.IPC.Constants;
using Gaming.IPC.Message;
using Gaming.IPC.PipeClient;
using Gaming.IPC.Shared;
using Gaming.Protocol.BaseProtocol;
using HeadsetSimulation;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using Xunit;
using Animation = Gaming.API.Shared.Animation;
using AnimationType = Gaming.API.Shared.AnimationType;

namespace Gaming.Tests
{
    /// <summary>
    /// Jobs 11-17: client programs call the lighting pipes of the running service.
    /// </summary>
    [Collection("SimulatedUsbBus")]
    public class LightingJobsTests
    {
        /// <summary>
        /// Red shows on the dongle as the bytes 255, 0, 0, and the other two colours follow the
        /// same pattern in the expectations below.
        /// </summary>
        private static readonly LedColor Red = new LedColor(255, 0, 0);
        private static readonly LedColor Green = new LedColor(0, 255, 0);
        private static readonly LedColor Blue = new LedColor(0, 0, 255);

        /// <summary>
        /// Copies the arguments into MessageDatas in order, so they line up with the server
        /// method's positional parameters.
        /// </summary>
        private static MessageDatas Datas(object[] args)
        {
            var datas = new MessageDatas();
            foreach (var arg in args)
            {
                datas.Add(arg);
            }
            return datas;
        }

        private static T Call<T>(PipeClientMessages client, string method, params object[] args)
        {
            // The reply is read as T; Send below is used where no reply value is checked.
            return client.SendMessage<T>(new RequestMessage(method, Datas(args)));
        }

        private static void Send(PipeClientMessages client, string method, params object[] args)
        {
            client.SendMessage(new RequestMessage(method, Datas(args)));
        }

        /// <summary>
        /// A set is answered once queued, so the headset shows it a little later.
        /// </summary>
        private static void Shows<T>(T expected, Func<T> actual)
        {
            // The wait ends on a match or after 5 s, and the assertion runs either way, so a
            // timeout fails with both values shown. The structural comparer lets byte arrays match
            // by content.
            SpinWait.SpinUntil(() => StructuralComparisons.StructuralEqualityComparer.Equals(expected, actual()), 5000);
            Assert.Equal(expected, actual());
        }

        /// <summary>
        /// Sends a call the service refuses (the void send keeps the client connected) and checks
        /// the error it names.
        /// </summary>
        private static void Refused(SendError error, PipeClientMessages client, string method, params object[] args)
        {
            var refusal = Assert.Throws<Exception>(() => Send(client, method, args));
            // Only the bracketed error name is matched, not the rest of the message.
            Assert.Contains($"[{error}]", refusal.Message);
        }

        private static BlockingCollection<EventReceivedEventArgs> Events(PipeClientMessages client)
        {
            var events = new BlockingCollection<EventReceivedEventArgs>();
            // Only events raised after this subscription are collected, so it must come before the
            // call that triggers them.
            client.EventReceived += (sender, e) => events.Add(e);
            return events;
        }

        private static T NextEvent<T>(BlockingCollection<EventReceivedEventArgs> events, string name)
        {
            // Takes the next event in arrival order, waiting up to 10 s; an unrelated event
            // arriving first fails the name check instead of being skipped.
            Assert.True(events.TryTake(out var received, 10000), $"No event {name}");
            Assert.Equal(name, received.EventName);
            return received.GetData<T>();
        }

        private static void Unlink(RunningService service)
        {
            service.Dongle.SetLinkStatus(SimulatedDongle.NoLink);
            // Polls until the service itself reports the headset absent, so a refusal checked next
            // sees the unlinked state.
            RunningService.WaitUntil(() => service.HeadsetIs(HeadsetPresence.NotPresent));
        }

        [Fact]
        public void GalraLixInitializesReleasesAndDescribesTheLights()
        {
            using (var service = new RunningService())
            using (var galraLix = new PipeClientMessages(PipeNames.GalraLix))
            using (var settings = new PipeClientMessages(PipeNames.GameSettings))
            {
                Send(galraLix, GalraLixMethods.Initialize);
                // Initialize and Release on the GalraLix pipe show up as the game state read over
                // the separate settings pipe.
                Assert.Equal(GalraLixGameState.GameControl, Call<GalraLixGameState>(settings, GameSettingsMethods.GetGalraLixGameState));
                Send(galraLix, GalraLixMethods.Release);
                Assert.Equal(GalraLixGameState.Normal, Call<GalraLixGameState>(settings, GameSettingsMethods.GetGalraLixGameState));

                Assert.Equal("AW988", Call<DeviceDescription>(galraLix, GalraLixMethods.GetDevDescription).DeviceName);
                Assert.Equal(2, Call<int>(galraLix, GalraLixMethods.GetNumLights));
                // Index 1 asks for the second zone, matching the zone list order Alien Head, Dual
                // Tron Bar.
                var zone = Call<GalraLixLightZone>(galraLix, GalraLixMethods.GetLightData, 1);
                Assert.Equal("Dual Tron Bar", zone.Description);
                Assert.Equal(1, zone.LightZoneIndex);
                Assert.Equal(GalraLixActionType.Morph | GalraLixActionType.Pulse | GalraLixActionType.Color,
                    Call<GalraLixActionType>(galraLix, GalraLixMethods.GetLightingCapabilities));

                Unlink(service);
                // The same unlinked state gives HeadsetAway on the lighting pipe and
                // Afx20HeadsetNotPresent on RenreRa.
                Refused(SendError.HeadsetIsOff, galraLix, GalraLixMethods.GetNumLights);
            }
        }

        [Fact]
        public void GalraLixColoursReachTheZonesUnlessInGameLightingIsOff()
        {
            using (var service = new RunningService())
            using (var galraLix = new PipeClientMessages(PipeNames.GalraLix))
            using (var settings = new PipeClientMessages(PipeNames.GameSettings))
            {
                // Arguments are the zone indexes {0}, then 1 and the colour; only zone 0 is lit,
                // so zone 1 has no set colour recorded.
                Send(galraLix, GalraLixMethods.SetLightColor, new[] { 0 }, 1, Red);
                Shows(new byte[] { 255, 0, 0 }, () => service.Dongle.LastSetLed(0));
                Assert.Null(service.Dongle.LastSetLed(1));

                var action = Datas(new object[] { new[] { 1 }, 1, GalraLixActionType.Pulse });
                // The two colours go in under their MessageDataType keys, after the positional
                // arguments.
                action.Add(MessageDataType.ColorA, Green);
                action.Add(MessageDataType.ColorB, Blue);
                galraLix.SendMessage(new RequestMessage(GalraLixMethods.SetLightActionColor, action));
                // Pulsing at medium tempo, on the zone asked for only.
                Shows(new byte[] { 1, 0, 255, 0, 0, 0, 255, 0x0F, 0 }, () => service.Dongle.ZoneAnimation(1));
                // Zone 0 keeps the leading byte 7 that a single-colour set gives (as the SetLed
                // expectation in the lighting test also shows), so the action touched zone 1 only.
                Assert.Equal(7, service.Dongle.ZoneAnimation(0)[0]);

                Send(galraLix, GalraLixMethods.RestoreDefaultColors);
                // The restore resets zone 0 as well, since it wipes the single colour set earlier
                // and leaves both zones identical.
                Shows(new byte[] { 1, 0, 240, 240, 0, 0, 0, 0x0F, 0 }, () => service.Dongle.ZoneAnimation(1));
                Assert.Equal(service.Dongle.ZoneAnimation(1), service.Dongle.ZoneAnimation(0));

                Send(settings, GameSettingsMethods.SetGameEventsEnabled, false);
                // With in-game events off, the colour call is refused and nothing reaches zone 1,
                // which still has no set colour.
                Refused(SendError.IngameDisabled, galraLix, GalraLixMethods.SetLightColor, new[] { 1 }, 1, Red);
                Assert.Null(service.Dongle.LastSetLed(1));
            }
        }

        [Fact]
        public void GameSettingsKeepTheSwitchAndReportTheGameState()
        {
            using (var service = new RunningService())
            using (var galraLix = new PipeClientMessages(PipeNames.GalraLix))
            using (var settings = new PipeClientMessages(PipeNames.GameSettings))
            {
                var events = Events(settings);
                // Game events start enabled on a fresh service.
                Assert.True(Call<bool>(settings, GameSettingsMethods.GetGameEventsEnabled));
                Send(settings, GameSettingsMethods.SetGameEventsEnabled, false);
                Assert.False(Call<bool>(settings, GameSettingsMethods.GetGameEventsEnabled));
                // The expected value is read from GamingSystemInformation when the test runs, not
                // fixed.
                Assert.Equal(new GamingSystemInformation().IsCyberelSystem, Call<bool>(settings, GameSettingsMethods.GetIsGalraLixSystem));
                Assert.Equal(GalraLixGameState.Normal, Call<GalraLixGameState>(settings, GameSettingsMethods.GetGalraLixGameState));

                Send(galraLix, GalraLixMethods.Initialize);
                // The state change made through the GalraLix client arrives as an event on the
                // settings client, which was subscribed before Initialize.
                Assert.Equal(GalraLixGameState.GameControl, NextEvent<GalraLixGameState>(events, GameSettingsEvents.GameStateChanged));
                Send(galraLix, GalraLixMethods.Release);
                Assert.Equal(GalraLixGameState.Normal, NextEvent<GalraLixGameState>(events, GameSettingsEvents.GameStateChanged));
            }
        }

        [Fact]
        public void HeadsetLightingSetsAndReadsAnimationsAndDescribesTheZones()
        {
            using (var service = new RunningService())
            using (var lighting = new PipeClientMessages(PipeNames.HeadsetLighting))
            {
                var morph = new Animation(new[] { 0, 1 }, AnimationsTempo.Fast, AnimationType.Morphing, Red, Blue);
                Send(lighting, HeadsetLightingMethods.SetLedAnimation, morph, false);
                // Zone 0's bytes start with 3, then Red and Blue as given in the animation.
                Shows(new byte[] { 3, 255, 0, 0, 0, 0, 255, 0x28, 0 }, () => service.Dongle.ZoneAnimation(0));

                // One morph set over both zones reads back as a single animation holding both zone
                // indexes.
                var read = Assert.Single(Call<Animation[]>(lighting, HeadsetLightingMethods.GetLedAnimation));
                Assert.Equal(new[] { 0, 1 }, read.ZoneIndexes);
                Assert.Equal(AnimationType.Morphing, read.AnimationType);
                Assert.Equal(AnimationsTempo.Fast, read.Tempo);
                Assert.Equal(Red, read.ColorA);
                Assert.Equal(Blue, read.ColorB);

                Send(lighting, HeadsetLightingMethods.SetLed, new[] { 1 }, Green, true);
                Shows(new byte[] { 7, 0, 255, 0, 0, 0, 0, 0, 0 }, () => service.Dongle.ZoneAnimation(1));
                // Now one read per zone.
                var both = Call<Animation[]>(lighting, HeadsetLightingMethods.GetLedAnimation).OrderBy(a => a.ZoneIndexes.Single());
                // SetLed on zone 1 split the pair, so each read now names one zone (Single throws
                // otherwise), and ordering by it puts zone 0's morph first.
                Assert.Equal(new[] { AnimationType.Morphing, AnimationType.SingleColor }, both.Select(a => a.AnimationType).ToArray());
                Assert.Equal(Green, both.Last().ColorA);

                Assert.Equal(2, Call<int>(lighting, HeadsetLightingMethods.GetLightZoneCount));
                var zones = Call<GalraLixLightZone[]>(lighting, HeadsetLightingMethods.GetLightZones);
                Assert.Equal(new[] { "Alien Head", "Dual Tron Bar" }, zones.Select(z => z.Description));
                var supported = Call<AnimationType[]>(lighting, HeadsetLightingMethods.GetSupportedAnimations);
                // There are seven supported animations, as many as the IDs the RenreRa metadata
                // lists.
                Assert.Equal(7, supported.Length);
                Assert.Contains(AnimationType.Arrow, supported);

                var tooMany = new Animation(new[] { 0, 1, 2 }, AnimationsTempo.Fast, AnimationType.Morphing, Red, Blue);
                // Three zone indexes on a two-zone headset are refused with BadParameters.
                Refused(SendError.BadParameters, lighting, HeadsetLightingMethods.SetLedAnimation, tooMany, false);
            }
        }

        [Fact]
        public void HeadsetLightingSetsRestoresBrightnessAndSwitchesTheLights()
        {
            using (var service = new RunningService())
            using (var lighting = new PipeClientMessages(PipeNames.HeadsetLighting))
            {
                // Medium set with false is the level RestoreBrightnessLevel returns to after
                // Lowest is set with true.
                Send(lighting, HeadsetLightingMethods.SetBrightnessLevel, BrightnessLevel.Medium, false);
                Shows((byte)0x4C, () => service.Dongle.Brightness);
                Assert.Equal(BrightnessLevel.Medium, Call<BrightnessLevel>(lighting, HeadsetLightingMethods.GetBrightnessLevel));
                Send(lighting, HeadsetLightingMethods.SetBrightnessLevel, BrightnessLevel.Lowest, true);
                Shows((byte)0x19, () => service.Dongle.Brightness);
                Send(lighting, HeadsetLightingMethods.RestoreBrightnessLevel);
                Shows((byte)0x4C, () => service.Dongle.Brightness);

                // Snapshot of zone 0 before SetLed, which RestoreLed must bring back byte for
                // byte.
                var saved = service.Dongle.ZoneAnimation(0);
                Send(lighting, HeadsetLightingMethods.SetLed, new[] { 0 }, Green, true);
                Shows(new byte[] { 7, 0, 255, 0, 0, 0, 0, 0, 0 }, () => service.Dongle.ZoneAnimation(0));
                Send(lighting, HeadsetLightingMethods.RestoreLed);
                Shows(saved, () => service.Dongle.ZoneAnimation(0));

                Send(lighting, HeadsetLightingMethods.SetLightingEnabled, false);
                // Disabling lighting sets bit 0 of the dongle's settings flags, and enabling
                // clears it.
                Shows(1, () => service.Dongle.SettingsFlags & 1);
                Assert.False(Call<bool>(lighting, HeadsetLightingMethods.GetLightingEnabled));
                Send(lighting, HeadsetLightingMethods.SetLightingEnabled, true);
                Shows(0, () => service.Dongle.SettingsFlags & 1);
                Assert.True(Call<bool>(lighting, HeadsetLightingMethods.GetLightingEnabled));

                Unlink(service);
                Refused(SendError.HeadsetAway, lighting, HeadsetLightingMethods.GetBrightnessLevel);
            }
        }

        private static SOLRATRA.FX.Core.Lighting.Animation Custom(Effect effect, params uint[] colors)
        {
            // One looped sequence on LED 1 with a single action at brightness 100. In the
            // expectations, LED 1 lands in zone 0 and LED 2 in zone 1.
            var action = new LightingAction { Effect = effect, Brightness = 100, Color = colors };
            var sequence = new Sequence { IsLooped = true, LEDs = new[] { 1 }, Actions = new[] { action } };
            return new SOLRATRA.FX.Core.Lighting.Animation(5, "Custom") { Sequence = new[] { sequence } };
        }

        /// <summary>
        /// One of the shipped metadata's animations, as a lighting program lists and customizes it.
        /// </summary>
        private static PredefinedAnimation Predefined(int id, int led, params uint[] colors)
        {
            // Single throws if the metadata has no animation with this ID, or more than one.
            var animation = new AW988HeadsetVersionFenlarioAfx20().PredefinedAnimations.Single(a => a.ID == id);
            animation.LEDs = new[] { led };
            animation.Colors = colors;
            return animation;
        }

        [Fact]
        public void RenreRaPlaysAndStoresAnimationsScaledByTheGlobalBrightness()
        {
            using (var service = new RunningService())
            using (var renreRa = new PipeClientMessages(PipeNames.RenreRa))
            {
                Send(renreRa, RenreRaMethods.PlayAnimation, Custom(Effect.Color, 0xFF0000));
                // Red 0xFF0000 on LED 1 appears as 255, 0, 0 on zone 0.
                Shows(new byte[] { 255, 0, 0 }, () => service.Dongle.LastSetLed(0));

                Send(renreRa, RenreRaMethods.SetGlobalBrightnessLevel, 50, false);
                Shows((byte)0x7F, () => service.Dongle.Brightness);
                Send(renreRa, RenreRaMethods.PlayAnimation, Custom(Effect.Color, 0x00FF00));
                // With the global level at 50, full green 255 arrives as 127.
                Shows(new byte[] { 0, 127, 0 }, () => service.Dongle.LastSetLed(0));

                Send(renreRa, RenreRaMethods.SetDefaultCustomAnimation, Custom(Effect.Morph, 0x00FF00, 0x0000FF));
                // The default custom morph lands as a zone animation starting with 3, like the
                // headset lighting morph, followed by green then blue.
                Shows(new byte[] { 3, 0, 255, 0, 0, 0, 255, 0x32, 0 }, () => service.Dongle.ZoneAnimation(0));

                Send(renreRa, RenreRaMethods.PlayCustomizedPredifinedAnimation, Predefined(2, 2, 0xFFFF00));
                // Predefined ID 2 on LED 2 takes the yellow given and lands on zone 1 with the
                // leading byte 1 that the GalraLix pulse also produced.
                Shows(new byte[] { 1, 255, 255, 0, 0, 0, 0, 0x0F, 0 }, () => service.Dongle.ZoneAnimation(1));
                // Static default blue keeps the metadata's colour.
                Send(renreRa, RenreRaMethods.SetDefaultPredefinedAnimation, Predefined(19, 1, 0xFF0000));
                Shows(new byte[] { 7, 0, 240, 240, 0, 0, 0, 0, 0 }, () => service.Dongle.ZoneAnimation(0));

                // Each of these four calls is refused with Afx20NotSupported.
                Refused(SendError.Afx20NotSupported, renreRa, RenreRaMethods.SetColorsForMacroModes, new uint[] { 0xFF });
                Refused(SendError.Afx20NotSupported, renreRa, RenreRaMethods.SetBootupAnimation, 1);
                Refused(SendError.Afx20NotSupported, renreRa, RenreRaMethods.StartAnimation, 1);
                Refused(SendError.Afx20NotSupported, renreRa, RenreRaMethods.StopAnimation);
            }
        }

        [Fact]
        public void RenreRaGivesTheMetadataAndFollowsTheHeadsetPresence()
        {
            using (var service = new RunningService())
            using (var renreRa = new PipeClientMessages(PipeNames.RenreRa))
            {
                var events = Events(renreRa);
                var metadata = Call<DeviceMetadata>(renreRa, RenreRaMethods.GetStaticInfo);
                Assert.Equal("AW988", metadata.DeviceInfo.Model);
                Assert.Equal(new[] { "Alien Head", "Dual Tron Bar" }, metadata.LigthingInfo.Leds.Select(l => l.Description));
                // IDs 2 and 19, used with Predefined above, are among these seven.
                Assert.Equal(new[] { 1, 2, 4, 7, 8, 12, 19 }, metadata.LigthingInfo.Animations.Select(a => a.ID));
                // Presence is asked with a HeadsetStateMethods name over the RenreRa pipe.
                Assert.Equal(HeadsetPresence.Present, Call<HeadsetPresence>(renreRa, HeadsetStateMethods.GetHeadsetPresenceAfx2));

                service.Dongle.SetLinkStatus(SimulatedDongle.NoLink);
                // The presence event is awaited here instead of calling Unlink, and the query just
                // after already reports the change.
                Assert.Equal(HeadsetPresence.NotPresent, NextEvent<HeadsetPresence>(events, HeadsetStateEvents.HeadsetPresenceChanged));
                Assert.Equal(HeadsetPresence.NotPresent, Call<HeadsetPresence>(renreRa, HeadsetStateMethods.GetHeadsetPresenceAfx2));
                // While unlinked, RenreRa refuses playback with Afx20HeadsetNotPresent.
                Refused(SendError.Afx20HeadsetNotPresent, renreRa, RenreRaMethods.PlayAnimation, Custom(Effect.Color, 0xFF));

                service.Dongle.SetLinkStatus(SimulatedDongle.LinkActive);
                // Restoring the link raises the event again, this time with Present.
                Assert.Equal(HeadsetPresence.Present, NextEvent<HeadsetPresence>(events, HeadsetStateEvents.HeadsetPresenceChanged));
            }
        }
    }
}
