/*
 * These tests drive the plugin-facing DeviceManager against a running service, then check that
 * ThreadedQueue can stop while its worker is blocked. The lighting test follows a plugin animation
 * down to the bytes the simulated dongle stores for each LED zone.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gaming.API.RenreRa;
using NorlaLia.Core.Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using Xunit;

namespace Gaming.Tests
{
    [Collection("SimulatedUsbBus")]
    public class PluginTests
    {
        [Fact]
        public void AnimationPlayedThroughTheDeviceManagerReachesTheHeadsetsLeds()
        {
            using (var service = new RunningService())
            {
                // The DeviceManager is created after the service is up; Initialize must succeed
                // and report a connection before anything else is used.
                var device = new DeviceManager();
                Assert.Equal(Result.Success, device.Initialize());
                Assert.True(device.IsConnected);
                var pulse = new LightingAction { Effect = Effect.Pulse, Brightness = 100, Color = new uint[] { 0x00FF00 }, Tempo = 0 };
                var animation = new Animation();
                // The looped sequence names LED 2 only, so only one zone should change.
                animation.Sequence.Add(new Sequence { IsLooped = true, LEDs = new List<int> { 2 }, Actions = new List<LightingAction> { pulse } });

                Assert.Equal(Result.Success, device.LightingManager.PlayAnimation(animation));

                // The LED command leaves through the command queue after the reply: Pulse (1),
                // green, black, tempo 0x19, in zone 1 (LED 2) only.
                RunningService.WaitUntil(() => service.Dongle.ZoneAnimation(1)[0] == 0x01);
                // The whole nine-byte zone 1 record is compared, not just its effect byte.
                Assert.Equal(new byte[] { 0x01, 0x00, 0xFF, 0x00, 0x00, 0x00, 0x00, 0x19, 0x00 }, service.Dongle.ZoneAnimation(1));
                // Zone 0 reads 0x07 and not the pulse code, so the animation did not touch it.
                Assert.Equal(0x07, service.Dongle.ZoneAnimation(0)[0]);
            }
        }

        [Fact]
        public void MacroModeProviderAndMacroManagerAnswerFromTheShippedMetadata()
        {
            using (new RunningService())
            {
                var device = new DeviceManager();
                Assert.Equal(Result.Success, device.Initialize());

                // With one macro mode reported, SetMode(1) is expected to fail.
                Assert.Equal(1, device.MacroModeProvider.MacroModesCount);
                Assert.Equal(new uint[] { 61680 }, device.MacroModeProvider.Colors);
                Assert.Equal(Result.Failure, device.MacroModeProvider.SetMode(1));
                Assert.Equal(Result.Success, device.MacroManager.GetKeys(out var keys));
                Assert.Empty(keys);
                Assert.Equal(Result.Success, device.MacroManager.GetMacroCapabilites(out var capabilities));
                // The repetition delay range the capabilities report has a maximum of 0.
                Assert.Equal(0, capabilities.RepetitionCaps.Delay.Max);
            }
        }

        [Fact]
        public void ThreadedQueueStopsWhileItsWorkerWaitsForTheQueueLock()
        {
            var queue = new ThreadedQueue();
            var processing = new ManualResetEventSlim();
            var proceed = new ManualResetEventSlim();
            Action<string> post = null;
            // The processor posts once more after Stop has begun, so the worker needs the queue's
            // lock while Stop joins it.
            post = queue.RegisterCallBack<string>(null, value => { processing.Set(); proceed.Wait(); post("again"); });
            queue.Start();
            post("first");
            Assert.True(processing.Wait(5000));

            // Stop runs on a background thread so that, if it hangs, the thread does not keep the
            // test process alive.
            var stopper = new Thread(queue.Stop) { IsBackground = true };
            stopper.Start();
            // The worker is released only once the stopping thread is blocked, so Stop is already
            // waiting when the worker posts again.
            RunningService.WaitUntil(() => (stopper.ThreadState & ThreadState.WaitSleepJoin) != 0);
            proceed.Set();

            // If Stop and the worker deadlock on the queue lock, Join returns false after five
            // seconds and the test fails.
            Assert.True(stopper.Join(5000), "Stop did not return");
        }
    }
}
