namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// Set command for the Avnera chip.
    /// </summary>
    public interface IAvneraGamingSetCommand : IGamingSetCommand
    {
    }
}
