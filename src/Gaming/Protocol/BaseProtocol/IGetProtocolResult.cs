/*
 * A set result contract extended with a settable data payload for get commands.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public interface IGetProtocolResult : ISetProtocolResult
    {
        object Data { get; set; }
    }
}
