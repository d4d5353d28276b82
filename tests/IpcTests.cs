using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Gaming.API.Shared;
using Gaming.IPC.Message;
using Gaming.IPC.PipeClient;
using Gaming.IPC.Shared;
using Xunit;

namespace Gaming.Tests
{
    public class IpcTests
    {
        private static ReplyMessage Event(string name, object value)
        {
            return new ReplyMessage { IsEvent = true, EventName = name, Data = new MessageDatas { value } };
        }

        [Fact]
        public void ReadHoldingPingAndTwoEventsYieldsBothEvents()
        {
            var name = Guid.NewGuid().ToString();
            using (var methodPipe = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            using (var eventPipe = new NamedPipeServerStream(name + "_event", PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                eventPipe.WaitForConnectionAsync();
                methodPipe.WaitForConnectionAsync();
                var events = new BlockingCollection<EventReceivedEventArgs>();
                using (var client = new PipeClientMessages(name))
                {
                    client.EventReceived += (sender, e) => events.Add(e);
                    Assert.True(SpinWait.SpinUntil(() => eventPipe.IsConnected, 5000));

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
                    Assert.False(events.TryTake(out _, 200));
                }
            }
        }
    }
}
