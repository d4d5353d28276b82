/*
 * Read-only view of an event kind paired with its untyped payload.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public interface IGamingEventData
    {
        GamingEventType EventType { get; }
        object Data { get; }
    }
}
