/*
 * Base types for commands whose first serialized byte is a report id. The get and set variants
 * differ only in whether a reply is awaited. Until a subclass overrides them, Serialize returns an
 * empty array, Deserialize returns the raw bytes, and Match accepts any reply whose first byte is
 * the report id. RequestReplug replaces CommandsToResend with a new list holding one
 * GetLinkStatusCommand, and StageCommand appends further commands to that list.
 */
using Gaming.Protocol.HeadsetProtocol.Events;
using System;
using System.Collections.Generic;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class BaseAvneraGamingSetCommand : BaseAvneraGamingCommand
    {
        public BaseAvneraGamingSetCommand(byte reportId, Guid id) : base(reportId, id)
        {
            // Set commands go out without waiting for a reply; get commands keep the base default
            // of true.
            ExpectReply = false;
        }
    }

    public class BaseAvneraGamingGetCommand : BaseAvneraGamingCommand
    {
        public BaseAvneraGamingGetCommand(byte reportId, Guid id) : base(reportId, id)
        { 
        }
    }

    public class BaseAvneraGamingCommand : IHeadsetCommand
    {
        protected byte ReportId;
        public BaseAvneraGamingCommand(byte reportId, Guid id)
        {
            ReportId = reportId;
            ExpectReply = true;
            CommandTimeoutMs = 1000;
            // Holds the full type name, e.g.
            // Gaming.Protocol.HeadsetProtocol.Commands.GetLinkStatusCommand.
            CommandName = GetType().ToString();
            Id = id;
        }

        public Guid Id { get; }
        public string CommandName { get; private set; }

        public bool ExpectReply { get; protected set; }

        public int CommandTimeoutMs { get; protected set; }

        public int CommandDuration { get; protected set; }

        public bool OverrideAllChecks { get; protected set; }

        public byte SendChecks { get; protected set; }

        public List<IHeadsetCommand> CommandsToResend { get; protected set; }

        public virtual byte[] Serialize()
        {
            return new byte[0];
        }

        public virtual object Deserialize(byte[] bytes)
        {
            return bytes;
        }

        public virtual bool Match(byte[] bytes)
        {
            // Throws on an empty array. Only byte 0 is compared, so every command that shares a
            // report id matches the same replies.
            return bytes[0] == ReportId;
        }

        protected void RequestReplug()
        {
            CommandsToResend = new List<IHeadsetCommand>();
            StageCommand(new GetLinkStatusCommand());
        }

        public void StageCommand(IHeadsetCommand command)
        {
            // Needs CommandsToResend to exist first; in this class only RequestReplug creates it,
            // and until then the property is null.
            CommandsToResend.Add(command);
        }
    }
}
