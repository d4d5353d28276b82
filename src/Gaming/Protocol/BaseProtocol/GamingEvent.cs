/*
 * Pairs an event kind with an untyped payload. The setters are private, so both values are fixed
 * in the constructor, and ToString prints them as "kind - data" for logs.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Protocol.BaseProtocol
{
    public class GamingEvent
    {
        public GamingEventType EventType { get; private set; }
        public object Data { get; private set; }

        public GamingEvent(GamingEventType eventType, object data)
        {
            EventType = eventType;
            Data = data;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"{EventType} - {Data}";
        }
    }
}
