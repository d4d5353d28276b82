/*
 * Result for set commands; it adds nothing to ProtocolResult's tracking.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public class SetProtocolResult : ProtocolResult, ISetProtocolResult
    {
        public SetProtocolResult() : base()
        {
        }
    }
}
