namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// A command that reads from the device: it tells its reply apart and turns it into a value.
    /// </summary>
    public interface IGamingGetCommand : IGamingCommand, IMatchable, IDeserialize
    {
    }
}
