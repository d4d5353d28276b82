namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// Result of a set command; it adds nothing to the state and error of IProtocolResult.
    /// </summary>
    public interface ISetProtocolResult : IProtocolResult
    {
    }
}
