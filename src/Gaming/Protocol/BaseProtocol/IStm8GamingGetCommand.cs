namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// Get command for the STM8 chip.
    /// </summary>
    public interface IStm8GamingGetCommand : IStm8GamingCommand, IGamingGetCommand
    {
    }
}
