/*
 * Exposes a controller's methods to one local client over two named pipes: a two-way method pipe
 * for requests and replies, and a send-only event pipe whose name adds "_event". PipeServerBytes
 * owns the pipes. Start creates both and waits for clients without blocking. Once the method
 * client connects, a background loop reads each request and passes the buffer to OnDataCallback;
 * once the event client connects, a watchdog pings it and restarts the server when the pings stop.
 * PipeServer installs that callback: it decodes each request with Messages, runs it through the
 * IMethodHandler and writes the reply back, while controller events leave through a delegate it
 * hands to the controller. Stop closes the pipes, Restart runs Stop and then Start, and after
 * Dispose a pending Restart does not start the server again.
 */
using Gaming.Controllers.Shared;
using Gaming.IPC.Message;
using Gaming.IPC.Server;
using Gaming.IPC.Shared;
using Gaming.Protocol.HeadsetProtocol;
using NLog;
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;


namespace Gaming.IPC.PipeServer
{
        /// <summary>
        /// Adds message decoding and controller dispatch on top of the byte-level pipe server.
        /// RegisterController has to be called for a controller's methods to be registered with the
        /// handler and for its events to reach the event pipe.
        /// </summary>
        public class PipeServer : PipeServerBytes, IServer, IConnectionChanged, IDisposable
        {
                /// <summary>
                /// Turns a method name and decoded arguments into a call on a registered
                /// controller; set once in the constructor.
                /// </summary>
                private IMethodHandler methodHandler;
                /// <summary>
                /// The controller from the last RegisterController call; a later call replaces it.
                /// </summary>
                public IPipeServerController Controller { get; private set; }

                /// <summary>
                /// Same value as the base flag: true from the moment a method client connects until
                /// Stop or a watchdog-detected disconnect.
                /// </summary>
                public new bool Connected => base.Connected;


                /// <summary>
                /// The method pipe uses pipeName as given and the event pipe uses pipeName +
                /// "_event". Setting OnDataCallback here routes every request buffer read by the
                /// base class into DataCallback.
                /// </summary>
                public PipeServer(IMethodHandler methodHandler, string pipeName = "pipe") : base(pipeName)
                {
                        this.methodHandler = methodHandler;
                        OnDataCallback = DataCallback;
                }


                /// <summary>
                /// Lets only one request at a time be decoded, run and answered, even if more than
                /// one read loop calls in.
                /// </summary>
                private object dataLock = new object();

                /// <summary>
                /// data is the whole read buffer and length is the count of valid bytes in it;
                /// bytes past length are never parsed.
                /// </summary>
                private void DataCallback(byte[] data, int length)
                {
                        lock (dataLock)
                        {
                                // A buffer that does not parse as a request is dropped, and the
                                // client gets no reply at all.
                                var method = Messages.GetRequestMessage(data, 0, length);
                                if (method == null)
                                {
                                        return;
                                }

                                // Arguments are decoded only when the request carries them;
                                // otherwise the handler is given null.
                                var arguments = method.Arguments == null ? null : Messages.GetDatas(method.Arguments);
                                // A null result means no reply is written, so a client waiting for
                                // one gets nothing.
                                var result = methodHandler.InvokeMethodOnController(method.Name, arguments);
                                if (result != null)
                                {
                                        var hasError = result.ProtocolResult.HasError;
                                        // Error text is the protocol result's ToString only on
                                        // error, else an empty string, so a reply never carries a
                                        // null Error.
                                        var error = hasError ? result.ProtocolResult.ToString() : string.Empty;
                                        var hasData = result.Data != null;
                                        // The list is always built but is only sent when
                                        // result.Data is not null. For a result with null Data,
                                        // the reply has HasData false and null data, and it still
                                        // carries the error flag and text.
                                        var replyData = new MessageDatas { result.Data };

                                        // The reply is built from the request message and goes
                                        // back on the method pipe, the pipe the request arrived
                                        // on.
                                        SendMethod(new ReplyMessage(method, hasData ? replyData : null) { HasError = hasError, Error = error, HasData = hasData });
                                }
                        }
                }


                /// <summary>
                /// Serializes the message with Messages and writes the bytes on the method pipe
                /// through the base class's byte-level send.
                /// </summary>
                private void SendMethod(IMessage message)
                {
                        var data = Messages.GetMessageData(message);
                        base.SendMethod(data);
                }

                /// <summary>
                /// Serializes the message and writes it on the event pipe; if no event client is
                /// connected, the event is dropped.
                /// </summary>
                private void SendEvent(IMessage message)
                {
                        var data = Messages.GetMessageData(message);
                        base.SendEvent(data);
                }

                /// <summary>
                /// The delegate is installed before the methods are registered, so the controller
                /// can raise events as soon as it is reachable through the handler.
                /// </summary>
                public void RegisterController(IPipeServerController controller)
                {
                        Controller = controller;
                        controller.RaiseEventDelegate = RaiseEventDelegate;
                        methodHandler.RegisterControllerMethods(controller);
                }

                /// <summary>
                /// An event is a ReplyMessage with IsEvent set and no originating request. The Id
                /// in the log is whatever ReplyMessage assigns.
                /// </summary>
                private void RaiseEventDelegate(string eventName, MessageDatas data)
                {
                        var eventMessage = new ReplyMessage()
                        {
                                IsEvent = true,
                                EventName = eventName,
                                Data = data,
                        };
                        logger.Trace($"Raising event ({eventName}) with Id = {eventMessage.Id} and data {eventMessage.Data?.ToString()}");
                        // Events share one write lock with replies, so an event waits while a
                        // reply or a ping is being written.
                        SendEvent(eventMessage);
                }
        }

        /// <summary>
        /// Manages the two server pipes and their lifecycle. methodLock guards methodPipe and
        /// eventLock guards eventPipe, because Start replaces both objects. sendlock together with
        /// the sending flag allows one write or ping at a time across both pipes.
        /// </summary>
        public class PipeServerBytes : IPipeServerBytes
        {
                /// <summary>
                /// Base pipe name, used as given for the method pipe and with "_event" appended for
                /// the event pipe.
                /// </summary>
                public string Name { get; private set; }


                /// <summary>
                /// A new source is created on each Start and cancelled by Stop; the read loop and
                /// the watchdog check it to end.
                /// </summary>
                private CancellationTokenSource cancellationTokenSource;
                private CancellationToken cancellationToken;

                /// <summary>
                /// Static, so every server instance logs through the same "Server" logger;
                /// PipeServer uses it as well.
                /// </summary>
                protected static Logger logger = LogManager.GetLogger("Server");

                /// <summary>
                /// Set by Stop and cleared by Start. While it is set, Restart returns at once and
                /// the watchdog ends without restarting.
                /// </summary>
                private bool stopping;
                /// <summary>
                /// Set only by Dispose; Restart checks it after its delay and then skips Start.
                /// </summary>
                private bool disposed;
                // Elsewhere than Windows (Mono) pipes have no security, no message mode and no drain wait.
                private static readonly bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
                /// <summary>
                /// Two-way pipe that allows a single instance; Start replaces it each time.
                /// </summary>
                internal NamedPipeServerStream methodPipe;
                /// <summary>
                /// Send-only pipe for events and pings; Start replaces it each time.
                /// </summary>
                internal NamedPipeServerStream eventPipe;
                /// <summary>
                /// Milliseconds between watchdog pings, chosen from the event pipe name each time
                /// the watchdog starts.
                /// </summary>
                internal int pingInterval { get; set; }
                /// <summary>
                /// Called from the read loop's task with the whole read buffer and the number of
                /// valid bytes in it.
                /// </summary>
                public Action<byte[], int> OnDataCallback;

                private bool connected;

                public bool Connected => connected;

                /// <summary>
                /// Raised only when the value actually changes, and the argument is the new state.
                /// </summary>
                public event EventHandler<bool> ConnectionChanged;

                /// <summary>
                /// Comparing first keeps repeated calls quiet. For example, a Restart from a
                /// connected state calls Stop, which sets false and raises once, and then Start,
                /// which sets false again and raises nothing.
                /// </summary>
                private void SetConnected(bool connected)
                {
                        if (this.connected != connected)
                        {
                                this.connected = connected;
                                logger.Info($"Pipe connection ({MethodPipeName}) changed to {connected}");
                                ConnectionChanged?.Invoke(this, connected);
                        }
                }

                #region Constructor
                /// <summary>
                /// Only records the name; no pipe exists until Start is called.
                /// </summary>
                public PipeServerBytes(string pipeName = "pipe")
                {
                        Name = pipeName;

                        logger.Debug($"Server started ({pipeName})");
                }

                #endregion


                #region Method Pipe handling

                /// <summary>
                /// These locks guard the pipe objects, which Start replaces and Stop closes.
                /// </summary>
                private object eventLock = new object();
                private object methodLock = new object();
                public string MethodPipeName { get; private set; }
                public string EventPipeName { get; private set; }


                /// <summary>
                /// Begins an asynchronous wait and returns. EventPipeConnected runs on a pool
                /// thread when a client connects or when the pipe is closed while waiting.
                /// </summary>
                private void ConnectEventPipe()
                {
                        logger.Trace($"Waiting for event client ({EventPipeName})");

                        lock (eventLock)
                        {
                                eventPipe.BeginWaitForConnection(EventPipeConnected, null);
                        }
                }

                private void EventPipeConnected(IAsyncResult ar)
                {
                        try
                        {
                                // EndWaitForConnection throws if Stop closed the pipe during the
                                // wait; the catch below handles that case.
                                lock (eventPipe)
                                {
                                        eventPipe.EndWaitForConnection(ar);
                                }

                                logger.Trace($"Event client connected ({EventPipeName})");
                                // Disconnect detection by ping begins only here, after the event
                                // client has connected.
                                StartEventPipeConnectionWatchdog();
                        }
                        catch (Exception e)
                        {
                                logger.Error(e);
                                // Apart from the disposed-pipe code, any failure restarts the
                                // whole server after 100 ms, from this callback's thread.
                                if (e.HResult != -2146232798) // pipe disposed
                                {
                                        Restart(100);
                                }
                        }
                }

                private void ConnectMethodPipe()
                {
                        logger.Trace($"Waiting for method client ({MethodPipeName})");

                        lock (methodLock)
                        {
                                methodPipe.BeginWaitForConnection(MethodPipeConnected, null);
                        }
                }

                /// <summary>
                /// Runs on a pool thread when the method client connects or when the waiting pipe
                /// is closed.
                /// </summary>
                private void MethodPipeConnected(IAsyncResult ar)
                {
                        try
                        {
                                lock (methodLock)
                                {
                                        methodPipe.EndWaitForConnection(ar);
                                }

                                logger.Trace($"Method client connected ({MethodPipeName})");
                                // Connected turns true on the method client alone; the event
                                // client may connect later or not at all.
                                SetConnected(true);
                                MethodPipeListen(); // Must be before event pipe
                        }
                        catch (Exception e)
                        {
                                // A disposed pipe is logged as a warning and left alone; any other
                                // failure restarts after 100 ms without being logged here.
                                if (e.HResult != -2146232798) // pipe disposed
                                {
                                        Restart(100);
                                }
                                else
                                {
                                        logger.Warn(e);
                                }
                        }
                }

                /// <summary>
                /// Starts a task that reads one request per pass into a fresh buffer, until the
                /// token is cancelled or the client disconnects.
                /// </summary>
                private void MethodPipeListen()
                {
                        System.Threading.Tasks.Task.Run(() =>
                        {
                                while (!cancellationToken.IsCancellationRequested && methodPipe.IsConnected)
                                {
                                        try
                                        {
                                                int numRead = 0;
                                                // The buffer starts at 20000 bytes and grows by
                                                // 20000 each time a read fills it.
                                                byte[] bytes = new byte[20000];

                                                int read = 0;

                                                // Holding methodLock for the whole read means any
                                                // code taking this lock, such as Start and the
                                                // disconnect step in Stop, waits until this read
                                                // returns.
                                                lock (methodLock)
                                                {
                                                        if (!methodPipe.CanRead)
                                                        {
                                                                break;
                                                        }
                                                        // A request longer than one read is read on until the whole message is there.
                                                        do
                                                        {
                                                                // Example: for a 25000-byte request, the first read
                                                                // fills all 20000 bytes. If SplitMessages finds no
                                                                // complete message, the buffer grows to 40000, the
                                                                // next read adds 5000, and the loop ends once a
                                                                // message is found or a read returns 0.
                                                                if (numRead == bytes.Length)
                                                                {
                                                                        Array.Resize(ref bytes, bytes.Length + 20000);
                                                                }
                                                                // The blocking wait on ReadAsync keeps the read on
                                                                // this task; the token ties the read to the current
                                                                // Start.
                                                                read = methodPipe.ReadAsync(bytes, numRead, bytes.Length - numRead, cancellationToken).GetAwaiter().GetResult();
                                                                numRead += read;
                                                        } while (read > 0 && Messages.SplitMessages(bytes, numRead).Count == 0);
                                                }
                                                // A read of 0 bytes means the client closed its end.
                                                // The loop then ends without restarting and without
                                                // changing Connected.
                                                if (read == 0)
                                                {
                                                        break;
                                                }

                                                // Called outside methodLock on this loop's task, so
                                                // the next request is read only after this one has
                                                // been handled and answered.
                                                OnDataCallback?.Invoke(bytes, numRead);
                                        }
                                        catch (IOException e)
                                        {
                                                logger.Error(e);
                                                // After an IOException the whole server restarts
                                                // after 1000 ms. This runs on the loop's task before
                                                // the loop condition is checked again.
                                                Restart(1000); // Wait sligtly
                                        }
                                }
                        });
                }
                #endregion

                #region Method Pipe server handling

                /// <summary>
                /// Called directly and also by Restart. It creates the pipes, then starts both
                /// connection waits and returns without waiting for clients.
                /// </summary>
                public void Start()
                {
                        try
                        {
                                logger.Trace($"Starting server ({Name})");

                                stopping = false;
                                // Reset so that a Restart from a stopped state can run again and
                                // watchdog restarts work once more.
                                SetConnected(false);

                                // Elsewhere than Windows (Mono) there is no PipeSecurity and no message mode:
                                // byte-mode pipes, whose reads the client splits into messages.
                                var mode = isWindows ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte;
                                // Null security leaves the platform default on systems other than
                                // Windows.
                                PipeSecurity security = null;
                                if (isWindows)
                                {
                                        security = new PipeSecurity();
                                        // Network logons are denied full control. Everyone,
                                        // built-in users, the current account and LocalSystem are
                                        // allowed in. Windows evaluates deny entries ahead of
                                        // allow entries, so clients that log on over the network
                                        // are refused even though they also match Everyone.
                                        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Deny));
                                        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                                        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                                        security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Name, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                                        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                                }

                                lock (methodLock)
                                {
                                        // Refuses to replace a pipe whose client is still
                                        // connected. The exception is caught below, which
                                        // schedules a Restart.
                                        if (methodPipe != null && methodPipe.IsConnected)
                                        {
                                                logger.Debug($"Cannot start a already connected pipe ({Name})");
                                                throw new Exception($"Cannot start a already connected pipe ({Name})");
                                        }
                                        // With a maximum of one instance, a second client cannot
                                        // open the same name while this pipe exists. The zero
                                        // buffer sizes leave the choice to the system.
                                        methodPipe = new NamedPipeServerStream(Name, PipeDirection.InOut, 1, mode, PipeOptions.Asynchronous, 0, 0, security);
                                        if (isWindows)
                                        {
                                                // Message read mode on Windows keeps each client
                                                // write as one message for the read loop.
                                                methodPipe.ReadMode = PipeTransmissionMode.Message;
                                        }
                                }

                                MethodPipeName = Name;
                                logger.Trace($"Method pipe created {Name}");

                                lock (eventLock)
                                {
                                        // The event pipe name is the method pipe name plus
                                        // "_event", so a client can derive one from the other.
                                        var name = $"{Name}_event";
                                        eventPipe = new NamedPipeServerStream(name, PipeDirection.Out, 1,
                                        mode, PipeOptions.Asynchronous, 0, 0, security);
                                        EventPipeName = name;
                                        logger.Trace($"Event pipe created {name}");
                                }
                                // A fresh source for each Start, since Stop cancelled the one
                                // before.
                                cancellationTokenSource = new CancellationTokenSource();
                                cancellationToken = cancellationTokenSource.Token;

                                ConnectMethodPipe(); // Must be first
                                ConnectEventPipe();
                        }
                        catch (Exception e)
                        {
                                // Any failure in creating the pipes or starting the waits lands
                                // here, including the already-connected case above.
                                SetConnected(false);
                                logger.Error(e);
                                logger.Debug($"Retrying to create {Name}");
                                // On a task of its own, so that retries that keep failing do not nest.
                                Task.Run(() => Restart(1000)); // Wait sligtly
                        }
                }

                /// <summary>
                /// Counts successful pings since the watchdog last started; it only appears in log
                /// messages.
                /// </summary>
                int pingCount = 0;
                /// <summary>
                /// Runs on its own task. It pings the event pipe every pingInterval until a check
                /// fails, then restarts the server unless the failure came from Stop.
                /// </summary>
                private void StartEventPipeConnectionWatchdog()
                {
                        Task.Run(() =>
                        {
                                logger.Trace($"ConnectionWatchdog started ({MethodPipeName})");
                                pingCount = 0;
                                // The interval is picked by exact event pipe name: one listed name
                                // gets 500 ms, and every other name, including the second listed
                                // one, gets 30000 ms.
                                switch (EventPipeName)
                                {
                                        case "AD027895-5181-4BBD-B685-CF05A7A96A62_event":
                                                pingInterval = 500;
                                                break;
                                        case "D462D57E-1358-4D23-BBDB-68B8FACE4A8D_event":
                                                pingInterval = 30000;
                                                break;
                                        default:
                                                pingInterval = 30000;
                                                break;
                                }
                                logger.Debug($"Event Ping Time : {pingInterval} - ({EventPipeName})");
                                // Each pass pings first and then sleeps. With 30000 ms, a lost
                                // client can go unnoticed for about 30 seconds.
                                while (EventPipeAlive())
                                {
                                        Task.Delay(pingInterval).Wait();
                                }
                                // A loop ended by Stop or cancellation exits quietly, so a
                                // deliberate Stop never causes a restart here.
                                if (!stopping && !cancellationTokenSource.IsCancellationRequested)
                                {
                                        lock (eventLock)
                                        {
                                                logger.Debug($"ConnectionWatchdog disconnect detected ({MethodPipeName}) - restarting (Event pipe connected {eventPipe.IsConnected} - IsCancellationRequested {cancellationTokenSource.IsCancellationRequested})");
                                        }
                                        NotifyOfDisconnect();
                                }
                                else
                                {
                                        logger.Debug($"ConnectionWatchdog disconnect detected - no restart");
                                }
                        });
                }

                /// <summary>
                /// The checks short-circuit, so PingEventPipe writes only while the server is
                /// running, the pipe is connected and the token is not cancelled.
                /// </summary>
                private bool EventPipeAlive()
                {
                        bool isConnected;
                        lock (eventLock)
                        {
                                isConnected = eventPipe.IsConnected;
                        }
                        return !stopping && isConnected && !cancellationTokenSource.IsCancellationRequested && PingEventPipe();
                }

                /// <summary>
                /// Reports the loss before restarting, so listeners see false even if the restart
                /// fails.
                /// </summary>
                private void NotifyOfDisconnect()
                {
                        SetConnected(false);
                        Restart(50); // Wait sligtly
                }

                /// <summary>
                /// Runs synchronously and blocks its caller for the delay. After a plain Stop,
                /// stopping stays set, so late Restart calls from failing waits or loops are
                /// ignored; Restart's own Stop is followed by Start, which clears the flag again.
                /// </summary>
                private void Restart(int delay)
                {
                        if (stopping)
                        {
                                logger.Trace($"Ignoring restart {MethodPipeName} - is stopping");
                                return;
                        }
                        logger.Debug($"Restarting {MethodPipeName} (delay {delay})");
                        Stop();
                        Task.Delay(delay).Wait();
                        // A server disposed meanwhile stays stopped.
                        if (!disposed)
                        {
                                Start();
                        }
                }

                /// <summary>
                /// sendlock serializes writes; sending lets Stop and the ping skip or wait while a
                /// write is under way.
                /// </summary>
                private object sendlock = new object();
                private bool sending;

                /// <summary>
                /// Sends a Method back through the method pipe
                /// </summary>
                /// <param name="bytes"></param>
                public void SendMethod(byte[] bytes)
                {
                        // Waits in 100 ms steps while another write or ping is flagged, then takes
                        // sendlock.
                        while (sending)
                        {
                                Task.Delay(100).Wait();
                        }

                        lock (sendlock)
                        {
                                // When no method client is connected, the bytes are dropped
                                // without an error.
                                if (methodPipe.IsConnected)
                                {
                                        sending = true;
                                        try
                                        {
                                                logger.Trace($"Send try - Datapipe : {MethodPipeName}");
                                                methodPipe.Write(bytes, 0, bytes.Length);
                                                methodPipe.Flush();
                                                if (isWindows)
                                                {
                                                        // On Windows this waits until the client has read
                                                        // everything, so a slow reader holds sendlock and
                                                        // delays events, pings and Stop.
                                                        methodPipe.WaitForPipeDrain();
                                                }
                                        }
                                        catch (Exception ex)
                                        {
                                                // A failed write is only logged; the caller is not
                                                // told.
                                                logger.Error(ex, $"Send failed - Datapipe : {MethodPipeName}");
                                        }
                                        finally
                                        {
                                                // Cleared in finally so a failed write cannot leave
                                                // other senders waiting forever.
                                                sending = false;
                                        }
                                }
                        }
                }

                /// <summary>
                /// Sends an Event back through the event pipe, if one is open.
                /// </summary>
                /// <param name="bytes"></param>
                public void SendEvent(byte[] bytes)
                {
                        // Uses the same sendlock and flag as SendMethod, so event writes and reply
                        // writes never overlap.
                        while (sending)
                        {
                                Task.Delay(100).Wait();
                        }

                        lock (sendlock)
                        {
                                // When no event client is connected, the event is dropped without
                                // an error.
                                if (eventPipe != null && eventPipe.IsConnected)
                                {
                                        sending = true;
                                        try
                                        {
                                                logger.Trace($"Send try - Eventpipe : {MethodPipeName}");
                                                eventPipe.Write(bytes, 0, bytes.Length);
                                                eventPipe.Flush();
                                                if (isWindows)
                                                {
                                                        eventPipe.WaitForPipeDrain();
                                                }
                                        }
                                        catch (Exception ex)
                                        {
                                                logger.Error(ex, $"Send failed - Eventpipe : {MethodPipeName}");
                                        }
                                        finally
                                        {
                                                sending = false;
                                        }

                                }
                        }
                }

                /// <summary>
                /// Writes a single 0xFF byte to the event pipe and returns true on success. It also
                /// returns true without writing while another write is flagged, treating that
                /// activity as proof the pipe is alive.
                /// </summary>
                private bool PingEventPipe()
                {
                        if (sending)
                        {
                                return true;
                        }
                        try
                        {
                                lock (sendlock)
                                {
                                        sending = true;

                                        // If the pipe is not connected, nothing is written and
                                        // control falls through to the false return after finally.
                                        if (eventPipe.IsConnected)
                                        {
                                                byte[] bytes = { 0xFF };
                                                eventPipe.Write(bytes, 0, 1);
                                                eventPipe.Flush();
                                                if (isWindows)
                                                {
                                                        eventPipe.WaitForPipeDrain();
                                                }
                                                pingCount++;
                                                return true;
                                        }
                                }
                        }
                        catch (Exception ex)
                        {
                                logger.Warn($"Ping failed event pipe, exception {pingCount} ({EventPipeName}) ({ex.Message}) ({ex.HResult})");
                                // For the two HResult codes listed, only the warning is logged;
                                // any other code also logs the full exception at trace level.
                                if (ex.HResult != -2147024664 && ex.HResult != -2147024787)
                                {
                                        logger.Trace(ex);
                                }
                        }
                        finally
                        {
                                sending = false;
                        }
                        // Reached when the pipe was not connected or the write threw.
                        logger.Warn($"Ping failed event pipe, ping count {pingCount} ({EventPipeName})");
                        return false;
                }

                /// <summary>
                /// Stop waits in its loop while this is true.
                /// </summary>
                private bool starting;

                /// <summary>
                /// Stops the server and clsoe method and event pipes, resulting in disconnect for all clients
                /// </summary>
                public void Stop()
                {
                        // Holding sendlock for the whole stop means no new send or ping can start
                        // while the pipes are being closed.
                        lock (sendlock)
                        {

                                logger.Debug($"Server stopping ({Name})");

                                while (sending || starting)
                                {
                                        Task.Delay(100).Wait();
                                }
                                try
                                {
                                        // Set before the pipes close, so Restart calls from the
                                        // failing waits and loops return without starting the
                                        // server.
                                        stopping = true;
                                        SetConnected(false);

                                        methodPipe?.Close();
                                        eventPipe?.Close();

                                        // Cancelling ends the read loop and the watchdog, both of
                                        // which check this token.
                                        cancellationTokenSource?.Cancel();

                                        logger.Trace($"Stopped server {Name}");
                                }
                                catch (Exception ex)
                                {
                                        logger.Warn($"Stopped server, exception {pingCount} ({EventPipeName}) ({ex.Message}) ({ex.HResult})");
                                        logger.Error(ex);
                                }

                                try
                                {
                                        // A second pass disconnects and closes each pipe under its
                                        // own lock. The two try blocks are separate, so an error
                                        // on the method pipe still lets the event pipe close.
                                        lock (methodLock)
                                        {
                                                if (methodPipe != null && methodPipe.IsConnected)
                                                {
                                                        methodPipe.Disconnect();
                                                }
                                                methodPipe?.Close();
                                        }
                                }
                                catch (Exception ex)
                                {
                                        logger.Trace($"Stopped server - Still conneced - Exception {Name}");
                                        logger.Error(ex);
                                }
                                try
                                {
                                        lock (eventLock)
                                        {
                                                if (eventPipe != null && eventPipe.IsConnected)
                                                {
                                                        eventPipe.Disconnect();
                                                }
                                                eventPipe?.Close();
                                        }
                                }
                                catch (Exception ex)
                                {
                                        logger.Trace($"Stopped server - EventLock - Exception {Name}");
                                        logger.Error(ex);
                                }
                                logger.Debug($"Server stopped ({Name})");
                        }
                }

                /// <summary>
                /// Disposes the server object and Stops it.
                /// </summary>
                public void Dispose()
                {
                        // Set before Stop so that a Restart already waiting out its delay skips
                        // Start afterwards.
                        disposed = true;
                        Stop();

                        cancellationTokenSource?.Dispose();
                        methodPipe?.Dispose();
                        eventPipe?.Dispose();
                }

                #endregion

        }

        #region Interfaces

        /// <summary>
        /// Read-only view of the two pipe names, which are set on each Start.
        /// </summary>
        public interface IPipeServerBytes
        {
                string MethodPipeName { get; }
                string EventPipeName { get; }
        }
        #endregion


}
