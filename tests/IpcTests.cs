/*
 * Runs a named-pipe server with a stub controller and a client against it, and checks four things:
 * requests reach the method registered under their name, typed replies come back, raised events
 * arrive, and errors carry their SendError name. WithServer gives each test its own pipe name,
 * registers the controller before starting the server, and disposes the client before the server.
 * The last test sets up two raw pipe streams in place of the server and writes event bytes
 * straight at the client.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Gaming.API.Shared;
using Gaming.Controllers.Shared;
using Gaming.Device.Devices;
using Gaming.IPC.Message;
using Gaming.IPC.PipeClient;
using Gaming.IPC.PipeServer;
using Gaming.IPC.Shared;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Xunit;

namespace Gaming.Tests
{
    public class IpcTests
    {
        /// <summary>
        /// Controller with no device: Protocol and Device are null and the device calls do nothing,
        /// so replies come only from the two attributed methods.
        /// </summary>
        private class TestController : IPipeServerController
        {
            /// <summary>
            /// The events test calls this delegate directly, so it has to be set by the time the
            /// server has started.
            /// </summary>
            public Action<string, MessageDatas> RaiseEventDelegate { get; set; }
            public IGamingProtocol Protocol => null;
            public IGamingDevice Device => null;
            public void SetDevice(IGamingDevice device) { }
            public void RemoveDevice() { }

            [ServerControllerMethod("SetLed")]
            public CommandResult SetLed(int[] zoneIndexes, LedColor color, bool isTemporary)
            {
                // Each argument feeds a different part of the version, so the reply string shows
                // all three arrived in place. For example, zones {1, 7}, LedColor(1, 9, 3) and
                // true give FwVersion(7, 9, 1), printed as 7.9.1.
                return CommandResult.CreateSuccess(new FwVersion(zoneIndexes[1], color.Green, isTemporary ? 1 : 0));
            }

            [ServerControllerMethod("GetLightZones")]
            public CommandResult GetLightZones(int count)
            {
                // The reply grows with count; 6000 yields the array 0 to 5999, which is big enough
                // to need more than one read.
                return CommandResult.CreateSuccess(Enumerable.Range(0, count).ToArray());
            }
        }

        /// <summary>
        /// Builds an event-flagged reply holding one data value, which the raw pipe test serializes
        /// onto the event pipe.
        /// </summary>
        private static ReplyMessage Event(string name, object value)
        {
            return new ReplyMessage { IsEvent = true, EventName = name, Data = new MessageDatas { value } };
        }

        private static void WithServer(Action<TestController, PipeClientMessages> test)
        {
            // A fresh GUID name per call keeps tests from connecting to each other's pipes.
            var name = Guid.NewGuid().ToString();
            var controller = new TestController();
            using (var server = new PipeServer(new MethodHandler(), name))
            {
                // The controller is registered before Start, so its methods exist before the
                // client connects.
                server.RegisterController(controller);
                server.Start();
                using (var client = new PipeClientMessages(name))
                {
                    test(controller, client);
                }
            }
        }

        [Fact]
        public void RequestReachesRegisteredMethodAndTypedReplyComesBack()
        {
            WithServer((controller, client) =>
            {
                var reply = client.SendMessage<FwVersion>(new RequestMessage("SetLed", new MessageDatas { new[] { 1, 7 }, new LedColor(1, 9, 3), true }));

                Assert.Equal("7.9.1", reply.ToString());
            });
        }

        [Fact]
        public void ReplyLongerThanOneReadArrivesWholeAndTheNextReplyIsItsOwn()
        {
            WithServer((controller, client) =>
            {
                var zones = client.SendMessage<int[]>(new RequestMessage("GetLightZones", new MessageDatas { 6000 }));
                // This second request checks that no bytes of the long reply were left unread and
                // taken as its answer.
                var reply = client.SendMessage<FwVersion>(new RequestMessage("SetLed", new MessageDatas { new[] { 1, 7 }, new LedColor(1, 9, 3), true }));

                Assert.Equal(Enumerable.Range(0, 6000), zones);
                Assert.Equal("7.9.1", reply.ToString());
            });
        }

        [Fact]
        public void RaisedEventArrivesWithTypedData()
        {
            WithServer((controller, client) =>
            {
                var events = new BlockingCollection<EventReceivedEventArgs>();
                client.EventReceived += (sender, e) => events.Add(e);
                EventReceivedEventArgs received = null;

                // Until the server has taken the event pipe's connection, an event is not sent.
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    // Each try raises a fresh event and waits up to 100 ms for one; copies that
                    // arrive later are not inspected.
                    controller.RaiseEventDelegate("HeadsetPresenceChanged", new MessageDatas { HeadsetPresence.NotPresent });
                    return events.TryTake(out received, 100);
                }, 5000));

                Assert.Equal("HeadsetPresenceChanged", received.EventName);
                Assert.Equal(HeadsetPresence.NotPresent, received.GetData<HeadsetPresence>());
            });
        }

        [Fact]
        public void UnknownMethodComesBackAsMethodNotFoundOnController()
        {
            WithServer((controller, client) =>
            {
                // The client turns an error reply into a plain Exception whose message carries the
                // SendError name.
                var error = Assert.Throws<Exception>(() => client.SendMessage<object>(new RequestMessage("NoSuchMethod")));

                Assert.Contains(nameof(SendError.MethodNotFoundOnController), error.Message);
            });
        }

        [Fact]
        public void ReadHoldingPingAndTwoEventsYieldsBothEvents()
        {
            var name = Guid.NewGuid().ToString();
            // Two raw server streams, the plain name for methods and the name plus "_event" for
            // events, take PipeServer's place so the test controls every byte.
            using (var methodPipe = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            using (var eventPipe = new NamedPipeServerStream(name + "_event", PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                // The waits are started and not awaited so the client's constructor can connect;
                // the event pipe's connection is then polled.
                eventPipe.WaitForConnectionAsync();
                methodPipe.WaitForConnectionAsync();
                var events = new BlockingCollection<EventReceivedEventArgs>();
                using (var client = new PipeClientMessages(name))
                {
                    client.EventReceived += (sender, e) => events.Add(e);
                    Assert.True(SpinWait.SpinUntil(() => eventPipe.IsConnected, 5000));

                    // A lone 0xFF byte and two serialized events go out in one write, so a single
                    // read can hold all three.
                    var bytes = new byte[] { 0xFF }
                        .Concat(Messages.GetMessageData(Event("BatteryStateChanged", new HeadsetBatteryStatus { BatteryStatus = BatteryStatus.Charging, Level = 80 })))
                        .Concat(Messages.GetMessageData(Event("Description", new DeviceDescription { DeviceName = "{\"}", Description = "}" })))
                        .ToArray();
                    eventPipe.Write(bytes, 0, bytes.Length);

                    Assert.True(events.TryTake(out var first, 5000));
                    Assert.True(events.TryTake(out var second, 5000));
                    Assert.Equal("BatteryStateChanged", first.EventName);
                    Assert.Equal(BatteryStatus.Charging, first.GetData<HeadsetBatteryStatus>().BatteryStatus);
                    Assert.Equal(80, first.GetData<HeadsetBatteryStatus>().Level);
                    Assert.Equal("Description", second.EventName);
                    Assert.Equal("{\"}", second.GetData<DeviceDescription>().DeviceName);
                    // No third event may follow, so the leading 0xFF byte must not surface as an
                    // event.
                    Assert.False(events.TryTake(out _, 200));
                }
            }
        }
    }
}
