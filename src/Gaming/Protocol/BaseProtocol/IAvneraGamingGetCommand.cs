namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// Get command for the Avnera chip.
    /// </summary>
    public interface IAvneraGamingGetCommand : IGamingGetCommand
    {
    }
}
