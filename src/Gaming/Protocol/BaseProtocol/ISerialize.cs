/*
 * Contract for turning an object into a raw byte array.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public interface ISerialize
    {
        byte[] Serialize();
    }
}
