namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// A command that writes to the device; its outcome is a set result.
    /// </summary>
    public interface IGamingSetCommand : IGamingCommand
    {
    }
}
