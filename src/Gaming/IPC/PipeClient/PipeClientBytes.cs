/*
 * Connects to a named pipe server on the local machine over two client pipes: an in/out pipe for
 * request-reply calls and an inbound pipe named after it with an "_event" suffix for pushed
 * events. Start opens both pipes, then queues a background read on the event pipe. That read
 * re-arms itself after each callback and raises EventData for each read longer than one byte.
 * SendData writes a request, starts an asynchronous read and blocks until ReplyReadCallback has
 * gathered a full message or ReplyTimeout passes. The Started, starting and sending flags,
 * together with sendLock, keep Start, SendData and Stop from overlapping, and a failure in Start
 * or SendData stops the client and rethrows.
 */
using System;
using System.IO.Pipes;
using System.IO;
using Gaming.IPC.Shared;
using Gaming.IPC.Message;
using System.Threading.Tasks;
using NLog;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.IPC.PipeClient
{
    public class PipeClientBytes : IDisposable
    {
        /// <summary>
        /// Request-reply pipe; every read, write and state check on it happens under methodLock,
        /// while Stop and Dispose close it without that lock.
        /// </summary>
        private NamedPipeClientStream methodPipe;
        private NamedPipeClientStream eventPipe;
        /// <summary>
        /// Serialises creating the event pipe, queuing reads on it and ending those reads.
        /// </summary>
        private object eventLock = new object();
        private object methodLock = new object();
        /// <summary>
        /// Held for the whole of Start, SendData and Stop, so connecting, one request-reply
        /// exchange and closing never interleave on one instance.
        /// </summary>
        private object sendLock = new object();
        private CancellationTokenSource cancellationTokenSource;
        private CancellationToken cancellationToken;

        public string PipeName { get; private set; }
        public bool Started { get; private set; }
        public bool isListening = false;
        /// <summary>
        /// Both flags are written only while sendLock is held, but Start, SendData and Stop also
        /// read them outside the lock to return early or to poll.
        /// </summary>
        private bool starting = false;
        private bool sending = false;

        [ExcludeFromCodeCoverage]
        public int ReplyTimeout { get; set; } = 2000;

        /// <summary>
        /// Written by ReplyReadCallback and read by SendData once replyResetEvent is set; SendData
        /// clears both before each request.
        /// </summary>
        private byte[] replyData;
        private int replyLength;
        private ManualResetEvent replyResetEvent = new ManualResetEvent(false);

        private static NLog.Logger logger = LogManager.GetLogger("Client");
        public event EventHandler<EventDataEventArgs> EventData;
        
        public PipeClientBytes(string pipeName)
        {
            PipeName = pipeName;
        }

        public void Start()
        {
            logger.Trace($"Starting client {PipeName}");

            if (Started || starting)
            {
                return;
            }

            lock (sendLock)
            {
                // Another thread may have started the client while this one waited for the lock.
                if (Started)
                {
                    return;
                }

                try
                {
                    starting = true;

                        cancellationTokenSource = new CancellationTokenSource();
                        cancellationToken = cancellationTokenSource.Token;

                    lock (methodLock)
                    {
                        methodPipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                        // Connect waits at most 1000 ms and throws TimeoutException if no server
                        // is listening, which the catch below logs at Debug level only.
                        methodPipe.Connect(1000);
                        // ReadMode can only be set once connected, so it has to follow Connect.
                        // Elsewhere than Windows (Mono) pipes have byte mode only.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                        {
                            methodPipe.ReadMode = PipeTransmissionMode.Message;
                        }
                    }

                    lock (eventLock)
                    {
                        eventPipe = new NamedPipeClientStream(".", $"{PipeName}_event", PipeDirection.In, PipeOptions.Asynchronous);
                        // The in-only event pipe gets 100 ms; a timeout here also lands in the
                        // catch, whose Stop closes the method pipe that is already connected.
                        eventPipe.Connect(100);
                    }

                    // Event reads begin before Started is set, so an event can be raised while
                    // Start is still returning.
                    ListenForEventData();

                    Started = true;

                    logger.Trace($"Start client success {PipeName}");
                }
                catch (System.Exception ex)
                {
                    Started = false;
                    starting = false;

                    logger.Debug($"Start client failed {PipeName}");

                    if (!(ex is TimeoutException))
                    {
                        logger.Error(ex);
                    }

                    // This thread still holds sendLock, which is re-entrant, and starting is
                    // already false, so the wait loop in Stop does not block on this thread.
                    Stop();

                    throw;
                }
                finally
                {
                    starting = false;
                }
            }
        }

        /// <summary>
        /// Each call uses a fresh PipeState, so every event gets its own 20000-byte buffer;
        /// EventReadCallback calls back here, which keeps one outstanding read at a time.
        /// </summary>
        void ListenForEventData()
        {
            Task.Factory.StartNew(() =>
            {
                var pipeState = new PipeState();

                try
                {
                    lock (eventLock)
                    {
                        // Once the pipe is closed or disconnected, no read is queued and the chain
                        // ends.
                        if (eventPipe.IsConnected)
                        {
                            eventPipe.BeginRead(pipeState.Buffer, 0, pipeState.Buffer.Length, EventReadCallback, pipeState);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Failed reading event");
                }
            });

        }

        private void EventReadCallback(IAsyncResult ar)
        {
            var pipeState = (PipeState)ar.AsyncState;

            int bytesCount;

            try
            {
                lock (eventLock)
                {
                    bytesCount = eventPipe.EndRead(ar);
                }
            }
            // A pipe closed by Stop throws ObjectDisposedException here under Mono, one replaced by
            // a restart ArgumentException.
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is ArgumentException)
            {
                logger.Warn(ex, "Failed reading event pipe");
                return;
            }

            // Reads of 0 or 1 byte raise no event, but the next read is queued either way.
            if (bytesCount > 1)
            {
                // The buffer is handed over whole together with the count of valid bytes, and the
                // next read does not reuse it.
                EventData?.Invoke(this, new EventDataEventArgs { Data = pipeState.Buffer, Length = bytesCount });
            }

            ListenForEventData();
        }

        /// <summary>
        /// Blocking round trip: starts the client on first use, waits out any start or send in
        /// progress, then under sendLock writes the request and returns exactly the reply bytes.
        /// </summary>
        protected byte[] SendData(byte[] data)
        {
            if (!Started && !starting)
            {
                Start();
            }

            // Polls every 100 ms without holding the lock; taking sendLock below is what actually
            // orders competing senders.
            while (sending || starting)
            {
                Delay(100).Wait();
            }

            lock (sendLock)
            {
                try
                {
                    sending = true;

                    // Cleared so that a reply from an earlier call cannot be returned; replyLength
                    // must start at 0 because ReplyReadCallback adds to it.
                    replyData = null;
                    replyLength = 0;

                    if (methodPipe == null)
                    {
                        throw new Exception($"Client not started ({PipeName})");
                    }

                    lock (methodLock)
                    {
                        if (!methodPipe.IsConnected)
                        {
                            throw new Exception($"Client not connected ({PipeName}");
                        }

                        if (!methodPipe.CanWrite)
                        {
                            logger.Warn($"Cannot write to pipe ({PipeName}");
                            throw new Exception($"Cannot write to pipe ({PipeName}");
                        }

                    methodPipe.Write(data, 0, data.Length);
                    methodPipe.Flush();
                    // Blocks until the server has read the whole request, before the reply read
                    // begins; Mono has no drain wait, so elsewhere than Windows it is skipped.
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    {
                        methodPipe.WaitForPipeDrain();
                    }

                        // Reset before BeginRead so that WaitOne reacts only to a Set made by this
                        // request's callback.
                        replyResetEvent.Reset();

                    var pipeState = new PipeState();

                    // The callback takes methodLock, which this thread releases when this block
                    // ends just below.
                    methodPipe.BeginRead(pipeState.Buffer, 0, pipeState.Buffer.Length, ReplyReadCallback, pipeState);
                    }

                    // WaitOne returns false after ReplyTimeout ms without a Set; the callback sets
                    // the event both on a complete reply and on a read failure.
                    if (!replyResetEvent.WaitOne(ReplyTimeout))
                    {
                        logger.Warn($"Client reply timeout ({ReplyTimeout}ms) ({PipeName}");
                        throw new TimeoutException($"Client reply timeout ({ReplyTimeout}ms)");
                    }

                    // Copies only the valid bytes from a buffer of 20000 bytes or more; for
                    // example, a 150-byte reply yields a 150-byte array.
                    var messageData = new byte[replyLength];

                    Array.Copy(replyData, 0, messageData, 0, replyLength);

                    return messageData;
                }
                catch (Exception ex)
                {
                    sending = false;

                    logger.Error(ex);

                    Stop();

                    throw ex;
                }
                finally
                {
                    sending = false;
                }
            }
        }

        /// <summary>
        /// replyLength counts every byte read for this request across chained reads into the same
        /// PipeState buffer.
        /// </summary>
        private void ReplyReadCallback(IAsyncResult ar)
        {
            var pipeState = (PipeState)ar.AsyncState;

            int bytesCount;

            try
            {
                lock (methodLock)
                {
                    bytesCount = methodPipe.EndRead(ar);

                    if (ar.IsCompleted && bytesCount > 0)
                    {
                        replyData = pipeState.Buffer;
                        replyLength += bytesCount;

                        // A reply longer than one read is read on into a larger buffer until the
                        // whole message is there.
                        if (Messages.SplitMessages(replyData, replyLength).Count == 0)
                        {
                            // For example, a first read of 20000 bytes with no whole message grows
                            // the buffer to 40000, and the next read fills offsets 20000 to 39999.
                            Array.Resize(ref pipeState.Buffer, replyLength + 20000);
                            methodPipe.BeginRead(pipeState.Buffer, replyLength, 20000, ReplyReadCallback, pipeState);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is ArgumentException)
            {
                // Set even on failure, so that SendData stops waiting at once instead of running
                // to the timeout.
                replyResetEvent.Set();
                return;
            }

            // Reached on a complete message and also when a read returns 0 bytes, which leaves
            // replyLength unchanged.
            replyResetEvent.Set();
        }

        /// <summary>
        /// Waits out any send or start, then closes both pipes and cancels the token source; errors
        /// while closing are logged, not thrown. Closing ends the pending event read, whose
        /// callback catches the error and stops re-arming.
        /// </summary>
        public void Stop()
        {
            lock (sendLock)
            {
                logger.Trace($"Stopping client {PipeName}");

                if (sending)
                {
                    logger.Trace("Stopping - waiting for send to complete");
                }

                // The catch blocks of Start and SendData clear their own flag before calling Stop,
                // so this loop does not wait on the calling thread.
                while (sending || starting)
                {
                    Delay(100).Wait();
                }

                try
                {
                    Started = false;
                    starting = false;

                    if (methodPipe != null)
                    {
                        methodPipe.Close();
                    }

                    if (eventPipe != null)
                    {
                        eventPipe.Close();
                    }

                    if (cancellationTokenSource != null)
                    {
                        cancellationTokenSource.Cancel();
                    }

                    logger.Trace($"Stopped client {PipeName}");
                }
                catch (Exception ex)
                {
                    logger.Warn($"Stopping client {PipeName} had exception ({ex.Message})");
                }
            }
        }

        /// <summary>
        /// Stops only if Started, then disposes the pipes and the token source; any failure is
        /// logged and swallowed, so Dispose does not throw.
        /// </summary>
        public void Dispose()
        {
            logger.Trace($"Disposing client {PipeName}");

            try
            {
                if (Started)
                {
                    Stop();
                }

                Started = false;

                if (methodPipe != null)
                {
                    methodPipe.Dispose();
                }

                if (eventPipe != null)
                {
                    eventPipe.Dispose();
                }

                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"Disposing client {PipeName} had exception ({ex.Message})");
            }
        }

        /// <summary>
        /// Completes a task after the given milliseconds through a one-shot timer (AutoReset
        /// false); callers block on it with Wait to poll.
        /// </summary>
        static Task Delay(double milliseconds)
        {
            var tcs = new TaskCompletionSource<bool>();
            System.Timers.Timer timer = new System.Timers.Timer();
            timer.Elapsed += (obj, args) =>
            {
                tcs.TrySetResult(true);
            };
            timer.Interval = milliseconds;
            timer.AutoReset = false;
            timer.Start();
            return tcs.Task;
        }
    }
    /// <summary>
    /// Passed as the async state, so each callback finds the buffer its own read filled. Buffer is
    /// a field, which lets Array.Resize take it by ref.
    /// </summary>
    class PipeState
    {
        /// <summary>
        /// 20000 bytes for one read; a longer reply grows it.
        /// </summary>
        public byte[] Buffer = new byte[20000];

        public PipeState()
        {
        }
    }
}
