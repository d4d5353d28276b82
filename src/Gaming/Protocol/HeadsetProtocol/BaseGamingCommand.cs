/*
 * Holds the state every gaming command carries: report id, command id, whether a reply is
 * expected, a result holder, and a duration that SendHelper waits after system sends.
 */
using Gaming.Protocol.BaseProtocol;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Protocol.HeadsetProtocol
{
    [ExcludeFromCodeCoverage]
    public abstract class BaseGamingCommand : IGamingCommand
    {
        /// <summary>
        /// Static counter that gives each constructed command its own Index, used to tag log lines.
        /// </summary>
        private static int index = 0;

        public byte ReportId { get; }

        public Guid CommandId { get; }

        public int Index { get; }

        private bool expectReply;

        public bool ExpectReply
        {
            get { return expectReply; }
            set { expectReply = value; }
        }

        public IProtocolResult ProtocolResult { get; internal set; }

        /// <summary>
        /// Defaults to 100; SendHelper passes it to Task.Delay, so it is a count of milliseconds.
        /// </summary>
        public int CommandDuration { get; protected set; }

        public bool OverrideAllChecks { get; set; }

        public BaseGamingCommand(byte reportId, Guid commandId)
        {
            ReportId = reportId;
            CommandId = commandId;
            ExpectReply = true;
            CommandDuration = 100;
            OverrideAllChecks = false;
            Index = index;
            index++;
        }

        /// <summary>
        /// Compares by CommandId only, so two instances of the same command count as equal.
        /// </summary>
        public bool Equals(IGamingCommand gamingCommand)
        {
            return CommandId.Equals(gamingCommand.CommandId);
        }

        public abstract byte[] Serialize();
    }
}
