/*
 * Wraps one gaming command for the queue: it carries the command's type, retry flag and remaining
 * retry budget, plus a ManualResetEvent that the queue worker sets once the command has been sent,
 * dropped or rejected, and that the sending thread waits on. Equality depends on the wrapped
 * command alone, so two wrappers around equal commands count as duplicates.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Gaming.Protocol.BaseProtocol;

namespace Gaming.Protocol.HidGamingProtocol
{
    public class CommandContainer : IEquatable<CommandContainer>, IDisposable 
    {
        /// <summary>
        /// Starts unset; SetRetry resets it so that each new attempt waits for a fresh signal.
        /// </summary>
        public ManualResetEvent ManualResetEvent { get; } = new ManualResetEvent(false);

        public IGamingCommand Command { get; }
        public bool Retry { get; }
        public CommandType Type { get; }
        public int Index { get; }

        public int RetryCount { get; set; }

        public string Name { get; private set; }

        public CommandContainer(IGamingCommand command, bool retry, CommandType type)
        {
            Name = LogHelper.GetCommandName(command);
            // With retry false the budget stays 0, which allows one attempt. With retry true, set
            // and get commands get 2, which allows up to three attempts, and an unknown type
            // throws.
            if (retry)
                switch (type)
                {
                    case CommandType.SetCommand:
                        RetryCount = 2;    
                        break;
                    case CommandType.GetCommand:
                        RetryCount = 2;    
                        break;
                    case CommandType.InGameCommand:
                        RetryCount = 0;    
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

            Index = command.Index;
            Command = command;
            Retry = retry;
            Type = type;
        }

        public bool Equals(CommandContainer other)
        {
            if (other == null)
            {
                return false;
            }
            return Command.Equals(other.Command);
        }
       
        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            ManualResetEvent.Dispose();
        }

        public void SetRetry()
        {
            ManualResetEvent.Reset();
            Command.ProtocolResult.SetRetry();
        }
    }
}
