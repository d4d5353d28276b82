using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Gaming.API.Shared;
using Gaming.Controllers.MainController;
using Gaming.IPC.RpcServer;
using HeadsetSimulation;
using Xunit;

namespace Gaming.Tests
{
    /// <summary>
    /// The service as Program starts it, over one fresh simulated dongle. Tests that start it share
    /// the simulated bus and the pipe names, so they run one at a time in the "SimulatedUsbBus"
    /// collection.
    /// </summary>
    public sealed class RunningService : IDisposable
    {
        public SimulatedDongle Dongle { get; }
        public MainController Controller { get; }
        public Wrapper Rpc { get; }
        public BlockingCollection<string> RpcEvents { get; } = new BlockingCollection<string>();

        public RunningService(bool linked = true)
        {
            foreach (var dongle in SimulatedUsbBus.Dongles)
            {
                SimulatedUsbBus.Detach(dongle);
            }
            Dongle = SimulatedUsbBus.AttachDongle();
            if (!linked)
            {
                Dongle.SetLinkStatus(SimulatedDongle.NoLink);
            }

            Controller = new MainController();
            Rpc = Wrapper.getInstance();
            Rpc.EventRaised += (name, text) => RpcEvents.Add($"{name} {text}");
            if (linked)
            {
                WaitUntil(() => HeadsetIs(HeadsetPresence.Present));
            }
        }

        public bool HeadsetIs(HeadsetPresence presence)
        {
            return (HeadsetPresence)Enum.Parse(typeof(HeadsetPresence), Rpc.HeadsetState.GetHeadsetPressenceString()) == presence;
        }

        /// <summary>
        /// Takes remote-call events until one starts with the given text.
        /// </summary>
        public string NextRpcEvent(string prefix)
        {
            string raised;
            while (RpcEvents.TryTake(out raised, 10000))
            {
                if (raised.StartsWith(prefix))
                {
                    return raised;
                }
            }
            throw new TimeoutException($"No event {prefix}");
        }

        public static void WaitUntil(Func<bool> condition, int milliseconds = 10000)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(stopwatch.ElapsedMilliseconds < milliseconds, "Timed out waiting");
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Controller.Dispose();
        }
    }
}
