/*
 * Contract for one device command: a unique id, a report id, its serialized bytes, whether a reply
 * is expected, and its result.
 */
using System;

namespace Gaming.Protocol.BaseProtocol
{
    public interface IGamingCommand : IReportId, ISerialize, IEquatable<IGamingCommand>
    {
        Guid CommandId { get; }
        int Index { get; }
        bool ExpectReply { get; }
        IProtocolResult ProtocolResult { get; }
        int CommandDuration { get; }

        bool OverrideAllChecks { get; set; }
    }
}
