/*
 * Base for Avnera get commands. Each starts with a GetProtocolResult to receive decoded data, and
 * by default accepts any reply whose first byte equals its report id.
 */
using Gaming.Protocol.BaseProtocol;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Protocol.HeadsetProtocol
{
    [ExcludeFromCodeCoverage]
    public abstract class BaseAvneraGamingGetCommand : BaseGamingCommand, IAvneraGamingGetCommand
    {
        public abstract object Deserialize(byte[] bytes);

        protected BaseAvneraGamingGetCommand(byte reportId, Guid commandId) : base(reportId, commandId)
        {
            ProtocolResult = new GetProtocolResult();
        }

        /// <summary>
        /// Subclasses override this when several commands share one report id.
        /// </summary>
        public virtual bool Match(byte[] data)
        {
            return data[0] == ReportId;
        }
    }
}
