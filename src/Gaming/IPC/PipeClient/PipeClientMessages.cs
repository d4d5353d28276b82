/*
 * Builds a message-level client on top of the byte client: requests are serialised with
 * Messages.GetMessageData, sent through the base round trip, and the reply is decoded, with a
 * reply error becoming an exception. Raw event reads from the base class are split into separate
 * messages, and each event message is raised as EventReceived with its decoded data. Sends run
 * under this class's own sendLock, which is separate from the base one, and a failed send stops
 * the client before rethrowing. The constructor can start the client at once, and it logs rather
 * than throws if that fails.
 */
using NLog;
using Gaming.IPC.Message;
using Gaming.IPC.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Gaming.IPC.PipeClient
{
    public class PipeClientMessages : PipeClientBytes, IApiClient, IDisposable
    {
        public bool AutoStart { get; set; }

        public event EventHandler<EventReceivedEventArgs> EventReceived;

        private static NLog.Logger logger = LogManager.GetLogger("Client");

        private object sendLock = new object();

        [ExcludeFromCodeCoverage]
        public PipeClientMessages(string pipeName, bool autoStart = true) : base(pipeName)
        {
            // Subscribed before Start, so the first event read after connecting already reaches
            // OnEventData.
            base.EventData += OnEventData;

            try
            {
                AutoStart = autoStart;

                // With autoStart false the client connects on the first send, because the base
                // SendData starts it.
                if (AutoStart)
                {
                    Start();
                }
            }
            catch(Exception ex)
            {
                logger.Error(ex);
            }
        }

        private void OnEventData(object sender, EventDataEventArgs eventDataEventArgs)
        {
            // A byte-mode read may hold pings and several events; each message is decoded alone.
            foreach (var segment in Messages.SplitMessages(eventDataEventArgs.Data, eventDataEventArgs.Length))
            {
                var message = Messages.GetReplyMessage(segment.Array, segment.Offset, segment.Count);

                var data = Messages.GetReplyMessageData(message);

                // Non-event messages in an event read are decoded but not raised.
                if (message.IsEvent)
                {
                    logger.Trace($"Raising event {message.EventName} ({message.Name} - {message.Id} - {PipeName})");
                    EventReceived?.Invoke(this, new EventReceivedEventArgs(message.EventName, data));
                }
            }
        }

        public void SendMessage(IMessage message)
        {
            logger.Trace($"Sending message ({message.Name} - {message.Id} - {PipeName})");

            var requestMessageData = Messages.GetMessageData(message);

            var data = SendData(requestMessageData);

            if (data == null)
            {
                logger.Error($"Sending message failed - no reply ({message.Name} - {message.Id} - {PipeName})");
                throw new Exception("Sending message failed - no reply");
            }

            var replyMessage = Messages.GetReplyMessage(data);

            if (replyMessage.HasError)
            {
                logger.Error($"Sending message failed ({message.Name} - {message.Id} - {PipeName})");
                logger.Error(replyMessage.Error);
                throw new Exception(replyMessage.Error);
            }

            logger.Trace($"Sending message success ({message.Name} - {message.Id} - {PipeName})");
        }

        /// <summary>
        /// Hides the base SendData so that every send here goes through this lock. The base catch
        /// has already called Stop, so the Started check keeps Stop from running a second time.
        /// </summary>
        new private byte[] SendData(byte[] data)
        {
            lock (sendLock)
            {
                try
                {
                    return base.SendData(data);
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                    if(Started)
                    {
                        Stop();
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the first decoded data item cast to T, or default(T) when the reply has no data
        /// or its first item is null. sendLock is taken again inside SendData, which works because
        /// the lock is re-entrant. An invalid cast is caught, logged, stops the client and is
        /// rethrown.
        /// </summary>
        public T SendMessage<T>(IMessage message)
        {
            lock (sendLock)
            {
                try
                {
                    logger.Trace($"Sending message ({message.Name} - {message.Id} - {PipeName})");

                    var requestMessageData = Messages.GetMessageData(message);
                    var replyMessage = Messages.GetReplyMessage(SendData(requestMessageData));

                    if (replyMessage.HasError)
                    {
                        logger.Error($"Sending message failed ({message.Name} - {message.Id} - {PipeName})");
                        throw new Exception(replyMessage.Error);
                    }

                    if (replyMessage.Data == null)
                    {
                        logger.Error($"Sending message failed - no reply ({message.Name} - {message.Id} - {PipeName})");
                        return default(T);
                    }

                    var data = Messages.GetReplyMessageData(replyMessage);

                    if (data == null || data.FirstOrDefault() == null)
                    {
                        return default(T);
                    }

                    logger.Trace($"Sending message success ({message.Name} - {message.Id} - {PipeName})");
                    return (T)data.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    logger.Error($"Sending message failed - exception - {ex.Message} ({message.Name} - {message.Id} - {PipeName})");
                    logger.Error(ex);
                    Stop();
                    throw;
                }
            }
        }
    }
}
