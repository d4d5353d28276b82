/*
 * Serialises gaming commands through one background worker that pulls from two queues, always
 * draining the priority queue before the normal one. The worker sends each command through the
 * wrapped protocol and then signals the command's container. Callers come in through the three Run
 * methods, which pick a queue, wait on the container's event with a timeout, and retry after a
 * delay. After a set or in-game send, the worker sleeps for the rest of the command's declared
 * duration, which spaces commands apart. Queue limits and a duplicate check fail a command by
 * setting an error on its result and signalling it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using LogManager = NLog.LogManager;
using Logger = NLog.Logger;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;

namespace Gaming.Protocol.HidGamingProtocol
{
    public class CommandQueue : ICommandQueue
    {
        /// <summary>
        /// Time left of the last command's CommandDuration after its send returned; it is
        /// recomputed for every dispatched command and is zero after a get.
        /// </summary>
        private int fillerDelay;
        private IGamingProtocol protocol;
        /// <summary>
        /// Container the worker is handling; TryDequeue writes it on each pass.
        /// </summary>
        private CommandContainer executingContainer;
        private static Logger logger = LogManager.GetLogger("FlowController");
        private static Logger commandLogger = LogManager.GetLogger("Command");
        private ConcurrentQueue<CommandContainer> sendQueue = new ConcurrentQueue<CommandContainer>();
        private ConcurrentQueue<CommandContainer> prioritySendQueue = new ConcurrentQueue<CommandContainer>();

        /// <summary>
        /// Caps for the normal and priority queues, checked at enqueue time; an add at or above the
        /// cap fails at once instead of blocking.
        /// </summary>
        public int QueueLimit { get; set; } = 10;
        public int PriorityQueueLimit { get; set; } = 5;
        [ExcludeFromCodeCoverage]
        public int CommandTimeout { get; set; } = 20000;

        private Stopwatch queueStopwatch = Stopwatch.StartNew();
        /// <summary>
        /// retryDelay is the pause before a retry; sendTimeout is how long each attempt waits for
        /// the worker's signal.
        /// </summary>
        private int retryDelay = 700;
        private int sendTimeout = 1000;
        /// <summary>
        /// Shared by all get calls; it times an attempt from enqueue to success for the log.
        /// </summary>
        private Stopwatch getStopwatch = new Stopwatch();


        public CommandQueue(IGamingProtocol protocol)
        {
            this.protocol = protocol;
            // The worker starts with the queue and never exits; this queue sends one command at a
            // time from here.
            Task.Run(async () =>
            {
                while (true)
                {
                    if (!prioritySendQueue.IsEmpty || !sendQueue.IsEmpty)
                    {
                        var priorityLabel = "";
                        var success = false;
                        // The priority queue wins whenever it holds anything, so commands in the
                        // normal queue wait until it is empty.
                        if (!prioritySendQueue.IsEmpty)
                        {
                            priorityLabel = "priority ";
                            success = prioritySendQueue.TryDequeue(out executingContainer);
                        }
                        else if (!sendQueue.IsEmpty)
                        {
                            success = sendQueue.TryDequeue(out executingContainer);
                        }

                        var containerName = executingContainer.Name;
                        var result = success ? "success" : "failed";
                        logger.Info($"#{ executingContainer.Index } Dequeue {priorityLabel}{containerName} ({result})  (queue:{prioritySendQueue.Count}/{sendQueue.Count})");

                        if (success)
                        {
                            // The duplicate check runs only for set and in-game commands, and only
                            // when more than two other commands are still waiting in that queue.
                            var notGetCommand = executingContainer.Type != CommandType.GetCommand;
                            // Contains compares through CommandContainer.Equals, that is, by
                            // command, so the dequeued container is dropped if an equal command is
                            // still queued behind it. For example, with three waiting and one of
                            // them equal, this one fails with CommandDuplicateAddFailed and the
                            // later copy is sent.
                            if (
                                sendQueue.Count > 2 
                                & notGetCommand
                                && sendQueue.Contains(executingContainer))
                            {
                                logger.Trace($"#{ executingContainer.Index } Command duplicate - ignoring {sendQueue.Count} ({containerName})");
                                commandLogger.Trace($"#{ executingContainer.Index } Command duplicate - ignoring {sendQueue.Count} ({containerName})");
                                executingContainer.Command.ProtocolResult.SetError(SendError.CommandDuplicateAddFailed);
                                executingContainer.ManualResetEvent.Set();
                            }
                            else if(prioritySendQueue.Count > 2
                                    & notGetCommand
                                    && prioritySendQueue.Contains(executingContainer))
                            {
                                logger.Trace($"#{ executingContainer.Index } Priority command duplicate - ignoring {prioritySendQueue.Count} ({containerName})");
                                commandLogger.Trace($"#{ executingContainer.Index } Priority command duplicate - ignoring {prioritySendQueue.Count} ({containerName})");
                                executingContainer.Command.ProtocolResult.SetError(SendError.CommandDuplicateAddFailed);
                                executingContainer.ManualResetEvent.Set();
                            }
                            else
                            {
                                
                                // Times only the protocol call, so the filler can subtract that
                                // time from the command's duration.
                                queueStopwatch.Restart();
                                switch (executingContainer.Type)
                                {
                                    case CommandType.SetCommand:
                                        logger.Trace($"#{ executingContainer.Index } Sending set command ({containerName})");
                                        protocol.SendGamingSetCommand((IGamingSetCommand) executingContainer.Command, executingContainer.Retry);
                                        queueStopwatch.Stop();
                                        // For example, a CommandDuration of 50 and a 20 ms send
                                        // give a 30 ms filler; a send slower than the duration
                                        // gives a negative value and no wait.
                                        fillerDelay = executingContainer.Command.CommandDuration - (int) queueStopwatch.ElapsedMilliseconds;
                                        logger.Trace($"#{ executingContainer.Index } {containerName} Done in {queueStopwatch.ElapsedMilliseconds}ms, filler {fillerDelay}, expected duration {executingContainer.Command.CommandDuration}, actual {fillerDelay + queueStopwatch.ElapsedMilliseconds}ms");
                                        break;

                                    case CommandType.GetCommand:
                                        logger.Trace($"#{ executingContainer.Index } Sending get command ({containerName})");
                                        protocol.SendGamingGetCommand((IGamingGetCommand) executingContainer.Command, executingContainer.Retry);
                                        queueStopwatch.Stop();
                                        // Gets are not padded, so the next command can follow at
                                        // once.
                                        fillerDelay = 0;
                                        logger.Trace($"#{ executingContainer.Index } {containerName} Done in {queueStopwatch.ElapsedMilliseconds}ms");
                                        break;

                                    case CommandType.InGameCommand:
                                        logger.Trace($"#{ executingContainer.Index } Sending in-game command ({containerName})");
                                        protocol.SendGamingSetIngameCommand((IGamingSetCommand) executingContainer.Command);
                                        queueStopwatch.Stop();
                                        fillerDelay = executingContainer.Command.CommandDuration - (int) queueStopwatch.ElapsedMilliseconds;
                                        logger.Trace($"#{ executingContainer.Index } {containerName} Done in {queueStopwatch.ElapsedMilliseconds}ms, filler {fillerDelay}, expected duration {executingContainer.Command.CommandDuration}, actual {fillerDelay + queueStopwatch.ElapsedMilliseconds}ms");
                                        break;
                                }

                                // The caller is released before the filler sleep, so it does not
                                // wait out the pacing delay.
                                executingContainer.ManualResetEvent.Set();
                                
                                if (fillerDelay > 0)
                                {
                                    // Blocks the worker, which holds back the next dequeue from
                                    // either queue.
                                    Task.Delay(fillerDelay).Wait();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Polling interval while both queues are empty.
                        Task.Delay(10).Wait();
                    }
                }
            });
        }

        /// <summary>
        /// Takes LED set commands and all in-game commands. A rejected container gets
        /// QueueLimitReached and its event set at once, so a waiting caller returns without running
        /// into the timeout.
        /// </summary>
        private void AddToQueue(CommandContainer commandContainer)
        {
           
            logger.Trace($"#{ commandContainer.Index } AddToQueue start({commandContainer.Name}) -------------------------------------------------------------------------");
            // With the default 10, an add fails once 10 are waiting.
            if (sendQueue.Count >= QueueLimit)
            {
                commandContainer.Command.ProtocolResult.SetError(SendError.QueueLimitReached);
                logger.Trace($"#{ commandContainer.Index } AddToQueue failed - limit {QueueLimit} ({commandContainer.Name})");
                commandContainer.ManualResetEvent.Set();
            }
            else
            {
                logger.Trace($"#{ commandContainer.Index} Queue ({commandContainer.Name}/{sendQueue.Count} in queue)");
                sendQueue.Enqueue(commandContainer);
                // Each successful add holds the calling thread a further 10 ms before it returns.
                Task.Delay(10).Wait();
                logger.Trace($"#{ commandContainer.Index } AddToQueue done ({commandContainer.Name})");
            }
        }

        /// <summary>
        /// Priority counterpart of AddToQueue, with its own limit (default 5); it takes all get
        /// commands and every set command that is not an LED command.
        /// </summary>
        private void AddToPriorityQueue(CommandContainer commandContainer)
        {
            logger.Trace($"#{ commandContainer.Index } AddToPriorityQueue start({commandContainer.Name}) -------------------------------------------------------------------------");
            if (prioritySendQueue.Count >= PriorityQueueLimit)
            {
                commandContainer.Command.ProtocolResult.SetError(SendError.QueueLimitReached);
                logger.Trace($"#{ commandContainer.Index } AddToQueue failed - limit { PriorityQueueLimit } ({commandContainer.Name})");
                commandContainer.ManualResetEvent.Set();
            }
            else
            {
                logger.Trace($"#{ commandContainer.Index } Priority queue ({commandContainer.Name}/{prioritySendQueue.Count} in queue)");
                prioritySendQueue.Enqueue(commandContainer);
                Task.Delay(10).Wait();
                logger.Trace($"#{ commandContainer.Index} AddToPriorityQueue done ({commandContainer.Name})");
            }
        }

        public ISetProtocolResult RunSetCommandOnQueue(IGamingSetCommand command, bool retry)
        {
            // LED and LED-animation commands go to the normal queue; every other set command uses
            // the priority queue.
            bool lowPriority = command is SetLedAnimationCommand || command is SetLedCommand;
            var container = new CommandContainer(command, retry, CommandType.SetCommand);
            // The retry loop runs in the background, and its Task is not awaited. The caller gets
            // the fresh success result built below, and the real outcome appears only on
            // command.ProtocolResult.
            Task.Run(() =>
            {
                bool isTimeout;
                bool retryIt;

                // Each pass re-enqueues the same container. With retry true, the check sees
                // RetryCount 2, 1 and 0, which gives three attempts and leaves it at -1; with
                // retry false, a single attempt also ends at -1.
                do
                {
                    if (lowPriority)
                    {
                        this.AddToQueue(container);
                    }
                    else
                    {
                        this.AddToPriorityQueue(container);
                    }

                    // Waits up to sendTimeout (1000 ms) for the worker to signal that the command
                    // was sent, dropped or rejected.
                    isTimeout = !container.ManualResetEvent.WaitOne(sendTimeout);
                    var isError = container.Command.ProtocolResult.HasError;
                    if (!isTimeout && !isError)
                    {
                        return container.Command.ProtocolResult;
                    }

                    if (isTimeout)
                    {
                        logger.Trace($"#{ container.Index } Send timeout");
                        container.Command.ProtocolResult.SetError(SendError.TransmitTimeout);
                    }

                    if (isError)
                    {
                        logger.Trace($"#{ container.Index } Error {container.Command.ProtocolResult.Error} - Avnera {container.Command.ProtocolResult.AvneraErrorCode} - STM8 {container.Command.ProtocolResult.Stm8ErrorCode} - Protocol {container.Command.ProtocolResult.ProtocolErrorCode}");
                    }

                    retryIt = container.RetryCount > 0;
                    container.RetryCount--;

                    if (retryIt)
                    {
                        // Resets the event so the next wait needs a new signal.
                        container.SetRetry();
                        logger.Trace($"#{ container.Index } Doing retry ({container.Name}/{container.RetryCount})");
                        Task.Delay(retryDelay).Wait();
                    }
                } while (retryIt);

                // isTimeout holds only the last attempt's outcome, so FlowControlTimeout is added
                // only when the final attempt timed out.
                if (isTimeout)
                {
                    container.Command.ProtocolResult.SetError(ProtocolErrorCode.FlowControlTimeout);
                }

                if (container.Command.ProtocolResult.HasError)
                {
                    logger.Trace($"#{ container.Index } Complete with error {container.Command.ProtocolResult.Error} - Avnera {container.Command.ProtocolResult.AvneraErrorCode} - STM8 {container.Command.ProtocolResult.Stm8ErrorCode} - Protocol {container.Command.ProtocolResult.ProtocolErrorCode} ({container.Name}/{container.RetryCount})");
                }
                else
                {
                    logger.Trace($"#{ container.Index } Complete with success ({container.Name}/{container.RetryCount})");
                }
                return container.Command.ProtocolResult;
            });

            var protocolResult = new SetProtocolResult();
            protocolResult.SetSuccess();
            return protocolResult;
        }

        /// <summary>
        /// Enqueues once, with no wait for the send and no retries. Result returns as soon as
        /// AddToQueue finishes, so the returned result shows QueueLimitReached or whatever state it
        /// already had.
        /// </summary>
        public ISetProtocolResult RunInGameCommandOnQueue(IGamingSetCommand command)
        {
            var container = new CommandContainer(command, false, CommandType.InGameCommand);
            var result = Task.Run(() =>
            {
                this.AddToQueue(container);
                return container.Command.ProtocolResult;
            });
            return (ISetProtocolResult)result.Result;
        }

        /// <summary>
        /// Unlike the set path, the caller blocks on Result until the retry loop ends. With retry
        /// true and every attempt timing out, that is three 1000 ms waits plus two 700 ms delays,
        /// over 4.4 s.
        /// </summary>
        public IGetProtocolResult RunGetCommandOnQueue(IGamingGetCommand command, bool retry)
        {
            var container = new CommandContainer(command, retry, CommandType.GetCommand);
            var result = Task.Run(() =>
            {
                bool isTimeout;
                bool retryIt;
                do
                {
                    
                    getStopwatch.Restart();
                    // Get commands always use the priority queue.
                    this.AddToPriorityQueue(container);
                    isTimeout = !container.ManualResetEvent.WaitOne(sendTimeout);

                    if (!isTimeout && !container.Command.ProtocolResult.HasError)
                    {
                        getStopwatch.Stop();
                        logger.Trace($"#{ container.Index } Complete with success ({container.Name}/{container.RetryCount}) in ({getStopwatch.ElapsedMilliseconds}ms)");
                        return container.Command.ProtocolResult;
                    }

                    if (isTimeout)
                    {
                        logger.Trace($"#{ container.Index } Send timeout");
                        container.Command.ProtocolResult.SetError(SendError.TransmitTimeout);
                    }
                    else if (container.Command.ProtocolResult is IGetProtocolResult getProtocolResult && getProtocolResult.Data == null)
                    {
                        logger.Trace($"#{ container.Index } No data");
                        container.Command.ProtocolResult.SetError(SendError.ResponseInvalidInput);
                    }

                    if (container.Command.ProtocolResult.HasError)
                    {
                        logger.Trace($"#{ container.Index } Error {container.Command.ProtocolResult.Error} - Avnera {container.Command.ProtocolResult.AvneraErrorCode} - STM8 {container.Command.ProtocolResult.Stm8ErrorCode} - Protocol {container.Command.ProtocolResult.ProtocolErrorCode}");
                    }

                    retryIt = container.RetryCount > 0;
                    container.RetryCount--;

                    if (retryIt)
                    {
                        container.SetRetry();
                        logger.Trace($"#{ container.Index } Doing retry ({container.Name}/{container.RetryCount})");
                        Task.Delay(retryDelay).Wait();
                    }
                } while (retryIt);
                
                if (isTimeout)
                {
                    container.Command.ProtocolResult.SetError(ProtocolErrorCode.FlowControlTimeout);
                }

                if (container.Command.ProtocolResult.HasError)
                {
                    logger.Trace($"#{ container.Index } Complete with error {container.Command.ProtocolResult.Error} - Avnera {container.Command.ProtocolResult.AvneraErrorCode} - STM8 {container.Command.ProtocolResult.Stm8ErrorCode} - Protocol {container.Command.ProtocolResult.ProtocolErrorCode} ({container.Name}/{container.RetryCount})");
                }
                else
                {
                    logger.Trace($"#{ container.Index } Complete with success ({container.Name}/{container.RetryCount})");
                }
                return container.Command.ProtocolResult;
            });
            return (IGetProtocolResult)result.Result;
        }

    }
}
