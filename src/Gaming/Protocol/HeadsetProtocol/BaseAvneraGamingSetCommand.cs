/*
 * Base for Avnera set commands, which are sent without waiting for a reply and record their
 * outcome in a SetProtocolResult.
 */
using Gaming.Protocol.BaseProtocol;
using System;

namespace Gaming.Protocol.HeadsetProtocol
{
    public abstract class BaseAvneraGamingSetCommand : BaseGamingCommand, IAvneraGamingSetCommand
    {
        public BaseAvneraGamingSetCommand(byte reportId, Guid commandId) : base(reportId, commandId)
        {
            ExpectReply = false;
            ProtocolResult = new SetProtocolResult();
        }
    }
}
