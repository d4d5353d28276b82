/*
 * Pairs a protocol result with optional decoded data, and offers factories for success, a given
 * send error, and not implemented.
 */
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;

namespace Gaming.Protocol.HeadsetProtocol
{
    public class CommandResult
    {
        public IProtocolResult ProtocolResult { get; set; }

        public object Data { get; set; }

        /// <summary>
        /// Starts with a SetProtocolResult so the factory methods have an object to mark as success
        /// or error.
        /// </summary>
        public CommandResult()
        {
            ProtocolResult = new SetProtocolResult();
        }

        public static CommandResult CreateSuccess(object data = null)
        {
            var result = new CommandResult { Data = data };
            result.ProtocolResult.SetSuccess();
            return result;
        }

        public static CommandResult CreateError(SendError error)
        {
            var result = new CommandResult();
            result.ProtocolResult.SetError(error);
            return result;
        }

        public static CommandResult NotImplemented()
        {
            var result = new CommandResult();
            result.ProtocolResult.SetError(SendError.NotImplemented);
            return result;
        }

        /// <summary>
        /// Takes Data from the get result; the set-result constructor leaves Data null.
        /// </summary>
        public CommandResult(IGetProtocolResult result)
        {
            ProtocolResult = result;
            Data = result.Data;
        }

        public CommandResult(ISetProtocolResult result)
        {
            ProtocolResult = result;
        }
    }
}
