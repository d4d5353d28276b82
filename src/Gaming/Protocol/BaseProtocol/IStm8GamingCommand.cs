/*
 * Command contract for STM8 packets, adding length, main and function command bytes, and an error
 * code set from a byte array.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public interface IStm8GamingCommand : IGamingCommand
    {
        byte Length { get; }
        byte MainCommand { get; }
        byte FunctionCommand { get; }

        Stm8ErrorCode ErrorCode { get; }

        void SetStm8ErrorCode(byte[] bytes);
    }
}
