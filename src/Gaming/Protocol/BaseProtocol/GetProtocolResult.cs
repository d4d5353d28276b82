/*
 * A ProtocolResult with an untyped Data payload, for use as the result of get commands.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public class GetProtocolResult : ProtocolResult, IGetProtocolResult
    {
        public object Data { get; set; }

        public GetProtocolResult() : base()
        {
        }
    }
}
