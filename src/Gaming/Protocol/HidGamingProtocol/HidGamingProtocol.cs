/*
 * Sends gaming commands to a HID device one at a time. It matches incoming input reports against
 * the command in flight and turns the remaining reports into gaming events. A send publishes its
 * SendContainer as currentContainer, writes the output report, and then blocks on the container's
 * ManualResetEvent until HandleData signals a reply or an error, or the timeout expires. Input
 * reports arrive through the top-level collection's event into dataQueue. One background loop
 * passes each report to HandleData and queues any report that is not a reply as an event. A second
 * loop holds those events back until no command is in flight, or the current one is handled,
 * before raising them.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Gaming.API.Shared;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Events;
using Gaming.USB.GamingUsbHidDevice;
using NLog;
using UsbHidDeviceInterface;

namespace Gaming.Protocol.HidGamingProtocol
{
    public class HidGamingProtocol : IGamingProtocol, IDisposable
    {
        private static Logger logger = LogManager.GetLogger("Protocol");
        private static Logger commandLogger = LogManager.GetLogger("Command");
        private static Logger communicationLogger = LogManager.GetLogger("Communication");
        /// <summary>
        /// Reply wait in milliseconds for every command that expects a reply. It is static and
        /// writable, so a change applies to all protocol instances at once, including sends already
        /// started that have not yet begun waiting.
        /// </summary>
        public static int GetCommandTimeout = 500;

        /// <summary>
        /// Collection that output reports are written to and whose InputReportReceived event feeds
        /// dataQueue. It is replaced only through SetTopLevelCollection.
        /// </summary>
        private IGamingTopLevelCollection currentTopLevelCollection;
        /// <summary>
        /// SetHidDevice picks the first gaming top-level collection whose MainUsagePage equals this
        /// value.
        /// </summary>
        public const int USAGEPAGE = 0xFFD0;

        public event EventHandler<GamingEventReceivedEventArgs> GamingEventReceived;

        public IUsbHidDevice Device { get; private set; }
        /// <summary>
        /// The command currently awaiting a reply, or null between sends. It is read by the data
        /// and event loops and written by SendGamingCommand, mostly under currentContainerLock, so
        /// the background loops always see a consistent snapshot of it.
        /// </summary>
        private SendContainer currentContainer = null;
        private object currentContainerLock = new object();
        public IDeviceState DeviceState { get; private set; }
        private GamingEventFactory eventFactory = new GamingEventFactory();
        /// <summary>
        /// Raw input reports, filled by OnTopLevelCollectionOnInputReportReceived and drained in
        /// order by the single HandleIncomingData loop.
        /// </summary>
        private ConcurrentQueue<byte[]> dataQueue = new ConcurrentQueue<byte[]>();
        /// <summary>
        /// Events created from reports that were not consumed as replies. HandleEvents is the only
        /// consumer.
        /// </summary>
        private ConcurrentQueue<GamingEvent> eventQueue = new ConcurrentQueue<GamingEvent>();
        private object receiveLock = new object();
        private object sendLock = new object();
        /// <summary>
        /// Started at construction and restarted on each send, so TimeSinceLastSend measures the
        /// gap between consecutive sends. For the first send it measures the time since the
        /// protocol was created.
        /// </summary>
        private Stopwatch sendStopwatch = Stopwatch.StartNew();
        /// <summary>
        /// Per-send state. It holds the command, the reply kind derived from it, a wait handle that
        /// HandleData signals, and a Handled flag. Once Handled is set, later reports are no longer
        /// matched against this send.
        /// </summary>
        private class SendContainer
        {
            private Stopwatch stopwatch = new Stopwatch();
            private bool handled = false;
            private readonly object handledLock = new object();

            public SendContainer(IGamingCommand command, bool retry)
            {
                if (command == null) throw new ArgumentException("Command cannot be null");
                this.Command = command;
                this.Retry = retry;
                this.Name = LogHelper.GetCommandName(command);
                // Throws ArgumentException for a command that expects a reply but has none of the
                // known command interfaces, so an unsupported command never reaches the device.
                this.ExpectedReply = GetExpectedReplyType(command);
                this.ManualResetEvent = new ManualResetEvent(false);
                // A static counter shared by all containers: the first container created gets 1,
                // the next gets 2, and so on across every protocol instance. It is used only in
                // log lines.
                this.Index = ++index;
            }


            public IGamingCommand Command { get; private set; }
            public bool Retry { get; private set; }
            public string Name { get; private set; }

            public bool OverrideAllChecks
            {
                get { return this.Command.OverrideAllChecks; }
            }

            public ExpectedReplyType ExpectedReply { get; private set; }

            public IProtocolResult ProtocolResult
            {
                get { return this.Command.ProtocolResult; }
            }

            public long TimeSinceLastSend { get; set; }

            public ManualResetEvent ManualResetEvent { get; private set; }

            public void StartSend()
            {
                this.stopwatch.Restart();
            }

            /// <summary>
            /// Marks the send as finished. After this, HandleData ignores incoming reports for this
            /// container, and HandleEvents stops holding events back for it.
            /// </summary>
            public IProtocolResult DoneSend()
            {
                this.stopwatch.Stop();
                this.Handled = true;
                return ProtocolResult;
            }

            public bool Handled
            {
                get
                {
                    lock (this.handledLock)
                    {
                        return this.handled;
                    }
                }
                private set
                {
                    lock (this.handledLock)
                    {
                        this.handled = value;
                    }
                }
            }

            private static int index = 0;
            public int Index { get; private set; }

            [ExcludeFromCodeCoverage]
            public override string ToString()
            {
                return $"#{Command.Index} Expected duration:{Command.CommandDuration}ms,\t actual duration:{this.stopwatch.ElapsedMilliseconds}ms,\t time between commands:{TimeSinceLastSend}ms,\t  state:{Command.ProtocolResult.State},\t error:{Command.ProtocolResult.Error},\t Command: {Name}";
            }

            [ExcludeFromCodeCoverage]
            public IProtocolResult TimeOut()
            {
                logger.Warn($"Reply timeout ({this.Name}) - (Timeout {GetCommandTimeout}ms)");
                communicationLogger.Warn($"Reply timeout ({this.Name}) - (Timeout {GetCommandTimeout}ms)");

                this.SetError(ProtocolErrorCode.TimeOut);
                return ProtocolResult;
            }

            public IProtocolResult NoDevice()
            {
                logger.Warn($"No device connected ({Name})");
                communicationLogger.Warn($"No device connected ({Name})");

                this.SetError(ProtocolErrorCode.NoDevice);
                return ProtocolResult;
            }

            public IProtocolResult Ignore()
            {
                logger.Warn($"Ignoring communication ({Name})");
                communicationLogger.Warn($"Ignoring communication ({Name})");

                this.SetError(SendError.Ignored);
                return ProtocolResult;
            }

            [ExcludeFromCodeCoverage]
            internal void SetError(AvneraErrorCode avneraErrorCode)
            {
                ProtocolResult.SetError(avneraErrorCode);
            }

            [ExcludeFromCodeCoverage]
            internal void SetError(Stm8ErrorCode errorCode)
            {
                ProtocolResult.SetError(errorCode);
            }

            /// <summary>
            /// Sets error and handles send
            /// </summary>
            public IProtocolResult SetError(ProtocolErrorCode error)
            {
                ProtocolResult.SetError(error);
                DoneSend();
                return ProtocolResult;
            }

            /// <summary>
            /// Sets error and handles send
            /// </summary>
            internal IProtocolResult SetError(SendError error)
            {
                ProtocolResult.SetError(error);
                DoneSend();
                return ProtocolResult;
            }

            /// <summary>
            /// Sets success and handles send
            /// </summary>
            public IProtocolResult SetSuccess()
            {
                if (!ProtocolResult.HasError)
                {
                    ProtocolResult.SetSuccess();
                }
                DoneSend();
                return ProtocolResult;
            }
        }

        /// <summary>
        /// Starts both background loops for the lifetime of the object, even when no device is
        /// given. A device can be attached later with SetHidDevice.
        /// </summary>
        public HidGamingProtocol(IDeviceState deviceState, IUsbHidDevice device = null)
        {
            this.DeviceState = deviceState;
            this.SetHidDevice(device);
            this.HandleIncomingData();
            this.HandleEvents();
        }

        /// <summary>
        /// Polls eventQueue every 10 ms when it is empty. For each event, it blocks this worker in
        /// 10 ms steps while a command is in flight and not yet handled, so events do not reach
        /// subscribers while a reply is still being awaited.
        /// </summary>
        private void HandleEvents()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        if (this.eventQueue.IsEmpty)
                        {
                            await Task.Delay(10);
                            continue;
                        }

                        GamingEvent gamingEvent = null;
                        if (!this.eventQueue.TryDequeue(out gamingEvent))
                        {
                            continue;
                        }

                        bool done = false;
                        do
                        {
                            lock (this.currentContainerLock)
                            {
                                done = this.currentContainer == null || this.currentContainer.Handled;
                            }

                            if (!done)
                            {
                                Task.Delay(10).Wait();
                            }
                        } while (!done);

                        logger.Trace($"Raising event {gamingEvent.EventType}");
                        // Each handler call runs on its own task, so handlers for consecutive
                        // events can overlap or finish out of order.
                        Task.Run(() => { this.GamingEventReceived?.Invoke(this, new GamingEventReceivedEventArgs(gamingEvent)); });

                    }
                    catch (Exception exception)
                    {
                        logger.Error(exception);
                    }
                }

            });
        }

        enum HandleDataResult
        {
            Unhandled,
            Error,
            ReplyHandled
        }

        /// <summary>
        /// Classifies one input report against the container snapshot. ReplyHandled means the
        /// report was consumed as the reply. Error and Unhandled both let the caller try to turn
        /// the report into an event. The wait handle is signalled for errors, for matching replies,
        /// and for any report when the command expects no reply or a reply of the AvneraSetReply
        /// kind.
        /// </summary>
        private HandleDataResult HandleData(SendContainer container, byte[] data)
        {
            // A report that arrives after the send is marked done, or after an error was recorded,
            // is not matched again. Because of this, a late reply after a timeout cannot change
            // the returned result.
            if (container != null && !container.ProtocolResult.HasError && !container.Handled)
            {
                logger.Trace($"#{container?.Index} HandlindData ({container.Name}/{container?.Index}) [{BitConverter.ToString(data).Replace("-", " ")}]");
                if (container.Command != null)
                {
                    // The error check runs before the reply is matched. A report that GetErrors
                    // decodes as an error therefore ends the wait even if it would not match the
                    // command.
                    GetErrors(container, data);
                    if (container.ProtocolResult.HasError)
                    {
                        logger.Warn($"#{container?.Index} Error {container.ProtocolResult.Error} - Avnera {container.ProtocolResult.AvneraErrorCode} - STM8 {container.ProtocolResult.Stm8ErrorCode} - Protocol {container.ProtocolResult.ProtocolErrorCode}");
                        communicationLogger.Warn($"#{container?.Index} Error {container.ProtocolResult.Error} - Avnera {container.ProtocolResult.AvneraErrorCode} - STM8 {container.ProtocolResult.Stm8ErrorCode} - Protocol {container.ProtocolResult.ProtocolErrorCode}");
                        container.ManualResetEvent.Set();
                        return HandleDataResult.Error;
                    }

                    switch (container.ExpectedReply)
                    {

                        case ExpectedReplyType.Stm8GetReply:
                        case ExpectedReplyType.AvneraGetReply:
                            IGamingGetCommand currentCommand = container.Command as IGamingGetCommand;
                            // A reply that does not match leaves the wait handle unsignalled, so
                            // the sender keeps waiting for a matching report until
                            // GetCommandTimeout expires.
                            if (currentCommand != null && currentCommand.Match(data))
                            {
                                // A null result is still stored and counted as the reply; it is
                                // only logged as a warning.
                                object result = currentCommand.Deserialize(data);

                                if (result == null)
                                {
                                    logger.Warn($"#{container?.Index} No data ({container.Name})");
                                }

                                ((IGetProtocolResult)container.ProtocolResult).Data = result;
                                container.ManualResetEvent.Set();
                                return HandleDataResult.ReplyHandled;
                            }
                            else
                            {
                                logger.Trace($"#{container?.Index} Reply does not match - ignoring ({container.Name})");
                            }

                            break;
                        case ExpectedReplyType.Stm8SetReply:
                            // A report that is not the acknowledgement returns Unhandled without
                            // signalling, so the sender keeps waiting for a matching report or the
                            // timeout.
                            if (CheckStm8SetAck(container, data))
                            {
                                container.ManualResetEvent.Set();
                                return HandleDataResult.ReplyHandled;
                            }
                            else
                            {
                                return HandleDataResult.Unhandled;
                            }
                        case ExpectedReplyType.AvneraSetReply:
                        case ExpectedReplyType.NoReply:
                            // For these kinds, any report that passed the error check ends the
                            // wait. The report is still returned as Unhandled, so it can also
                            // become an event.
                            container.ManualResetEvent.Set();
                            return HandleDataResult.Unhandled;
                    }

                }
                else
                {
                    logger.Warn($"#{container?.Index} HandlindData - failed, no command");
                }
            }
            else
            {
                string reason = container == null ? "null container" : container.ProtocolResult.State.ToString();
                if (container != null && container.Handled)
                {
                    reason = "already handled";
                }
                logger.Trace($"#{container?.Index} HandlindData - failed, {reason}");

            }

            return HandleDataResult.Unhandled;
        }

        /// <summary>
        /// Treats a report as the acknowledgement of a set command when its bytes 0, 3 and 4 equal
        /// the command's ReportId, MainCommand and FunctionCommand. A report shorter than 6 bytes
        /// is rejected even if those three bytes match.
        /// </summary>
        private bool CheckStm8SetAck(SendContainer container, byte[] data)
        {
            if (container == null || data.Length < 6) return false;
            BaseStm8GamingSetCommand currentCommand = container.Command as BaseStm8GamingSetCommand;
            if (currentCommand == null) return false;
            return currentCommand.ReportId == data[0] && currentCommand.MainCommand == data[3] && currentCommand.FunctionCommand == data[4];
        }

        [ExcludeFromCodeCoverage]
        private void HandleIncomingData()
        {
            // A single consumer loop, so reports are matched in arrival order. It polls every 10
            // ms when dataQueue is empty. Exceptions are logged and the loop continues with the
            // next report.
            Task.Run(async () =>
            {
                while (true)
                {
                    try
                    {
                        if (this.dataQueue.IsEmpty)
                        {
                            await Task.Delay(10);
                            continue;
                        }

                        logger.Trace($"HandleIncomingData ({this.dataQueue.Count})");


                        byte[] data = null;
                        if (!dataQueue.TryDequeue(out data))
                        {
                            logger.Trace("Could not dequeue data");
                            continue;
                        }

                        SendContainer container = null;
                        // Takes one snapshot of the container so that HandleData works on the same
                        // send even if SendGamingCommand clears it meanwhile.
                        lock (this.currentContainerLock)
                        {
                            container = this.currentContainer;
                        }

                        HandleDataResult result = this.HandleData(container, data);
                        logger.Trace($"#{container?.Index} HandlindData ({container?.Name}) - result {result}");
                        if (result == HandleDataResult.ReplyHandled)
                        {
                            continue;
                        }

                        // Reports that were not consumed as replies, including error replies, are
                        // offered to the event factory. Unknown and None types are dropped.
                        GamingEvent gamingEvent = eventFactory.CreateGamingEvent(data);
                        if (gamingEvent == null || gamingEvent.EventType == GamingEventType.Unknown || gamingEvent.EventType == GamingEventType.None)
                        {
                            continue;
                        }

                        eventQueue.Enqueue(gamingEvent);
                    }
                    catch (Exception exception)
                    {
                        logger.Error(exception);
                    }
                }
            });
        }

        /// <summary>
        /// After this call, Device is null. Sends that pass the device-state checks then return
        /// NoDevice without writing. The top-level collection subscription is left in place.
        /// </summary>
        public void RemoveHidDevice()
        {
            this.Device = null;
            currentContainer = null;
        }

        /// <summary>
        /// Detaches the handler from the previous collection before attaching to the new one, so
        /// reports are not queued twice. Passing null only removes the handler. A collection that
        /// is not yet open is opened here.
        /// </summary>
        public void SetTopLevelCollection(IGamingTopLevelCollection topLevelCollection)
        {
            if (currentTopLevelCollection != null)
            {
                currentTopLevelCollection.InputReportReceived -= this.OnTopLevelCollectionOnInputReportReceived;
            }

            if (topLevelCollection != null)
            {
                currentTopLevelCollection = topLevelCollection;
                currentTopLevelCollection.InputReportReceived += this.OnTopLevelCollectionOnInputReportReceived;

                if (!currentTopLevelCollection.IsOpen)
                {
                    currentTopLevelCollection.Open();
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private static ExpectedReplyType GetExpectedReplyType(IGamingCommand command)
        {
            if (!command.ExpectReply)
            {
                return ExpectedReplyType.NoReply;
            }
            if (command is IStm8GamingSetCommand)
            {
                return ExpectedReplyType.Stm8SetReply;
            }
            if (command is IStm8GamingGetCommand)
            {
                return ExpectedReplyType.Stm8GetReply;
            }
            if (command is IAvneraGamingGetCommand)
            {
                return ExpectedReplyType.AvneraGetReply;
            }
            if (command is IAvneraGamingSetCommand)
            {
                return ExpectedReplyType.AvneraSetReply;
            }

            throw new ArgumentException("Unknown reply type");
        }

        /// <summary>
        /// Replacing the device re-selects the top-level collection by usage page. If the device
        /// has no matching collection, SetTopLevelCollection receives null and only unsubscribes.
        /// Passing null clears Device but leaves the current collection untouched.
        /// </summary>
        public void SetHidDevice(IUsbHidDevice device)
        {
            Device = device;


            if (device != null)
            {
                var topLevelCollection =
                    device.TopLevelCollections.OfType<IGamingTopLevelCollection>()
                        .FirstOrDefault(x => x.MainUsagePage == USAGEPAGE);
                SetTopLevelCollection(topLevelCollection);
            }
        }

        enum ExpectedReplyType
        {
            Stm8GetReply,
            Stm8SetReply,
            AvneraGetReply,
            AvneraSetReply,
            NoReply
        }

        [ExcludeFromCodeCoverage]
        private void GetErrors(SendContainer container, byte[] data)
        {

            logger.Trace($"#{container?.Index} Checking errors ({container.Name}/{container?.Index}) [{BitConverter.ToString(data).Replace("-", " ")}] - Error {container.ProtocolResult.Error} - Avnera {container.ProtocolResult.AvneraErrorCode} - STM8 {container.ProtocolResult.Stm8ErrorCode} - Protocol {container.ProtocolResult.ProtocolErrorCode}");

            switch (container.ExpectedReply)
            {
                case ExpectedReplyType.Stm8GetReply:
                case ExpectedReplyType.Stm8SetReply:
                    {
                        var current = container.Command as IStm8GamingCommand;
                        if (current != null)
                        {
                            // The command decodes its own error code from the report, and the
                            // container's result is updated only when that code is not Ok.
                            current.SetStm8ErrorCode(data);
                            if (current.ErrorCode != Stm8ErrorCode.Ok)
                            {
                                container.SetError(current.ErrorCode);
                                logger.Trace($"#{container?.Index} Found STM8 error {current.ErrorCode}");
                            }
                        }
                    }
                    break;
                case ExpectedReplyType.AvneraGetReply:
                case ExpectedReplyType.AvneraSetReply:
                    {
                        var result = AvneraEvents.GetError(data);
                        if (result != AvneraErrorCode.Success)
                        {
                            container.SetError(result);
                            logger.Trace($"#{container?.Index} Found Avnera error {result}");

                        }
                    }
                    break;
                case ExpectedReplyType.NoReply:
                    break;
            }
        }

        /// <summary>
        /// Runs on the collection's event thread and only enqueues the report. All matching and
        /// event work happens on the HandleIncomingData loop.
        /// </summary>
        private void OnTopLevelCollectionOnInputReportReceived(object sender, InputReportReceivedEventArgs inputReportReceivedEventArgs)
        {
            logger.Trace($"TopLevelCollection input report received {BitConverter.ToString(inputReportReceivedEventArgs.Data)}");
            dataQueue.Enqueue(inputReportReceivedEventArgs.Data);
        }


        /// <summary>
        /// The returned object is the command's own ProtocolResult, cast to ISetProtocolResult. A
        /// set command's result must therefore implement that interface, or the cast throws.
        /// </summary>
        public ISetProtocolResult SendGamingSetCommand(IGamingSetCommand command, bool retry)
        {
            SendContainer container = new SendContainer(command, retry);
            ISetProtocolResult result = (ISetProtocolResult)this.SendGamingCommand(container);
            commandLogger.Trace(container);
            return result;
        }

        /// <summary>
        /// Same flow as SendGamingSetCommand. The command's ProtocolResult must implement
        /// IGetProtocolResult, and after a matched reply its Data holds the deserialized value.
        /// </summary>
        public IGetProtocolResult SendGamingGetCommand(IGamingGetCommand command, bool retry)
        {
            SendContainer container = new SendContainer(command, retry);
            IGetProtocolResult result = (IGetProtocolResult)this.SendGamingCommand(container);
            commandLogger.Trace(container);
            return result;
        }

        /// <summary>
        /// Identical to SendGamingSetCommand with retry false. The Retry value is only stored on
        /// the container.
        /// </summary>
        public ISetProtocolResult SendGamingSetIngameCommand(IGamingSetCommand command)
        {
            SendContainer container = new SendContainer(command, false);
            ISetProtocolResult result =  (ISetProtocolResult)this.SendGamingCommand(container);
            commandLogger.Trace(container);
            return result;
        }

        /// <summary>
        /// Blocks the caller until the send completes, fails or times out. The device-state checks
        /// reject the command before anything is written unless OverrideAllChecks is set. The
        /// Device null check applies even with the override.
        /// </summary>
        private IProtocolResult SendGamingCommand(SendContainer container)
        {
            if (!this.DeviceState.HasHidDevice && !container.OverrideAllChecks)
            {
                commandLogger.Warn($"#{container.Command.Index} - {container.Name} - Command rejected (No HID device)");
                container.SetError(SendError.NoDevice);
                return container.Ignore();
            }

            if (!this.DeviceState.HasLink && !container.OverrideAllChecks)
            {
                commandLogger.Warn($"#{container.Command.Index} - {container.Name} - Command rejected (No Link)");
                container.SetError(SendError.NoDevice);
                return container.Ignore();
            }

            if (this.DeviceState.HeadsetPresence == HeadsetPresence.NoHeadsetPresent && !container.OverrideAllChecks)
            {
                commandLogger.Warn($"#{container.Command.Index} - {container.Name} - Command rejected (No Headset)");
                container.SetError(SendError.Bypassed);
                return container.Ignore();
            }

            if (this.Device == null)
            {
                return container.NoDevice();
            }

            // A result that already carries an error is returned as it is, without writing to the
            // device.
            if (container.ProtocolResult.HasError)
            {
                return container.ProtocolResult;
            }

            // Holding sendLock for the whole send-and-wait allows only one command in flight per
            // instance. This keeps currentContainer unambiguous for HandleData.
            lock (this.sendLock)
            {
                container.StartSend();

                if (container.OverrideAllChecks)
                {
                    logger.Warn($"#{container?.Index} All checks ignored ({container.Name})");
                    communicationLogger.Warn($"#{container?.Index} All checks ignored ({container.Name})");
                }

                try
                {
                    // Clears any earlier signal so the wait below reacts only to reports matched
                    // after this send.
                    container.ManualResetEvent.Reset();
                    byte[] data = container.Command.Serialize();
                    container.TimeSinceLastSend = this.sendStopwatch.ElapsedMilliseconds;
                    this.sendStopwatch.Restart();

                    communicationLogger.Trace($"#{container?.Index} Sending ({container.Name}/{container?.Index}) - (Last send {container.TimeSinceLastSend}ms)  ----------------------");
                    logger.Trace($"#{container?.Index} Sending ({container.Name}/{container?.Index}) - (Last send {container.TimeSinceLastSend}ms)  ----------------------");

                    // currentContainer is set before the output report is written, so a reply
                    // that arrives while the write is still returning is matched as the reply.
                    lock (this.currentContainerLock)
                    {
                        this.currentContainer = container;
                    }

                    // Output is written through currentTopLevelCollection, not through Device. If
                    // no collection was ever set, this throws, and the send ends through the catch
                    // with SendError.Misc.
                    currentTopLevelCollection.SetHidOutput(container.Command.ReportId, data);


                    if (container.ExpectedReply == ExpectedReplyType.NoReply)
                    {
                        // Any report that comes in signals the event for NoReply commands, so this
                        // is a pause of at most about 10 ms before success is returned.
                        container.ManualResetEvent.WaitOne(10);
                        communicationLogger.Trace($"#{container?.Index} Send success - no reply");
                        logger.Trace($"#{container?.Index} Send success - no reply");
                        return container.SetSuccess();
                    }

                    logger.Trace($"#{container?.Index} Waiting for reply ({container.Name}/{container?.Index})");
                    // When the wait expires, TimeOut records the error and marks the send done.
                    // The HasError branch below then returns that result.
                    if (!container.ManualResetEvent.WaitOne(GetCommandTimeout))
                    {
                        logger.Trace($"#{container?.Index} Timeout ({container.Name}/{container?.Index})");
                        container.TimeOut();
                    }

                    if (container.ProtocolResult.HasError)
                    {
                        communicationLogger.Trace($"#{container?.Index} Send failed - {container.ProtocolResult.Error} - {container.ProtocolResult.AvneraErrorCode} - {container.ProtocolResult.Stm8ErrorCode} ({container.Name})");
                        // The error was recorded by GetErrors or TimeOut. DoneSend marks the send
                        // handled so that HandleData and HandleEvents stop treating it as in
                        // flight.
                        return container.DoneSend();
                    }

                    communicationLogger.Trace($"#{container?.Index} Send success - reply");

                    return container.SetSuccess();
                }
                catch (Exception exception)
                {
                    // The finally block below clears the field again under the lock, so after any
                    // exit path no container is left current.
                    this.currentContainer = null;
                    logger.Error(exception);
                    communicationLogger.Error(exception);
                    return container.SetError(SendError.Misc);

                }
                finally
                {
                    lock (this.currentContainerLock)
                    {
                        this.currentContainer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Removing the handler stops new input reports from being queued. Reports already in
        /// dataQueue or eventQueue can still be processed.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            // It does not stop the two background loops.
            if (currentTopLevelCollection != null)
                currentTopLevelCollection.InputReportReceived -= this.OnTopLevelCollectionOnInputReportReceived;
        }
    }
}
