/*
 * Lifecycle of a command send: not sent, succeeded, failed or retrying.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public enum SendState
    {
        NotSend,
        SendSucces,
        SendFailed,
        Retry
    }
}
