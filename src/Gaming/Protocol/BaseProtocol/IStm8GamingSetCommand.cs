namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// Set command for the STM8 chip, acknowledged by the chip.
    /// </summary>
    public interface IStm8GamingSetCommand : IStm8GamingCommand, IGamingSetCommand
    {
    }
}
