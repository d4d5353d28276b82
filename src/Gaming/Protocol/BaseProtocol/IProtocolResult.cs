/*
 * Contract for a command's outcome. It holds a send state, a caller-facing SendError and separate
 * STM8, Avnera and protocol error codes. The codes are set through the SetError overloads and
 * reset with ClearErrors or SetRetry.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public interface IProtocolResult
    {
        SendState State { get; }
        SendError Error { get; }
        Stm8ErrorCode Stm8ErrorCode { get; }
        AvneraErrorCode AvneraErrorCode { get; }
        ProtocolErrorCode ProtocolErrorCode { get; }
        bool HasError { get; }

        void SetError(Stm8ErrorCode error);
        void SetError(AvneraErrorCode error);
        void SetError(ProtocolErrorCode error);
        void SetError(SendError error);

        void SetSuccess();
        void ClearErrors();
        void SetRetry();
    }
}
