namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// An unsolicited input report the event factory recognises by its report id and turns into
    /// event data.
    /// </summary>
    public interface IGamingCommandEvent : IReportId, IMatchable, IDeserialize
    {
    }
}
