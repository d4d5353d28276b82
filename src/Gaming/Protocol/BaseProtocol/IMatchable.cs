/*
 * Contract for deciding whether a given byte array matches this object.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public interface IMatchable
    {
        bool Match(byte[] bytes);
    }
}
