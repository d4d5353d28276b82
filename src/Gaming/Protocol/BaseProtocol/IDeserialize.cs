/*
 * Contract for turning a raw byte array into a decoded object.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public interface IDeserialize
    {
        object Deserialize(byte[] bytes);
    }
}
