/*
 * Contract for anything that exposes the gaming protocol it uses.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public interface IGamingCommunication
    {
        IGamingProtocol Protocol { get; }
    }
}
