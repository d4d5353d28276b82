/*
 * Base types for commands framed for the STM8 controller: report id Stm8Command, a length byte, a
 * main-command byte, a function byte, then the payload. The constructor stores the caller's code
 * in MainCommand and leaves FunctionCommand at 0 for subclasses to change. By default a command
 * awaits a reply for 1000 ms and carries the DeviceState send check. The get and set subclasses
 * add nothing, so STM8 set commands still expect a reply unless a subclass clears it.
 */
using System;
using System.Collections.Generic;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class BaseStm8GamingSetCommand : BaseStm8GamingCommand
    {
        public BaseStm8GamingSetCommand(byte mainCommand, byte length, Guid guid) : base(mainCommand, length, guid)
        {
        }
    }

    public class BaseStm8GamingGetCommand : BaseStm8GamingCommand
    {
        public BaseStm8GamingGetCommand(byte mainCommand, byte length, Guid guid) : base(mainCommand, length, guid)
        {
        }
    }


    public class BaseStm8GamingCommand : IHeadsetCommand
    {
        public Guid Id { get; }
        public string CommandName { get; private set; }
        protected byte ReportId;
        /// <summary>
        /// In every STM8 command shown, Length equals the serialized size minus 2; e.g.
        /// SetBrightnessCommand sends 6 bytes with Length 4.
        /// </summary>
        protected byte Length;
        protected byte MainCommand;
        protected byte FunctionCommand;
        public BaseStm8GamingCommand(byte mainCommand, byte length, Guid guid)
        {
            MainCommand = mainCommand;
            FunctionCommand = 0;
            Length = length;
            ReportId = ReportIds.Stm8Command;
            ExpectReply = true;
            CommandTimeoutMs = 1000;
            CommandName = GetType().ToString();
            Id = guid;
            // Avnera commands leave SendChecks at 0 instead.
            SendChecks = (byte)SendCheck.DeviceState;
        }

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
            // Only the report id is compared, so without an override every STM8 reply matches. The
            // subclasses that parse replies also compare bytes 2 and 3.
            return bytes[0] == ReportId;
        }

    }
}
