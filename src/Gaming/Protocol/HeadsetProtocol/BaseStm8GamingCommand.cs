/*
 * Base for STM8 commands, which are all sent on the Stm8Command report id with the main command
 * byte. It can also read an error code back from a reply frame.
 */
using Gaming.Protocol.BaseProtocol;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Protocol.HeadsetProtocol
{
    [ExcludeFromCodeCoverage]
    public abstract class BaseStm8GamingCommand : BaseGamingCommand, IStm8GamingCommand
    {
        public byte Length { get; }
        public byte MainCommand { get; }
        public byte FunctionCommand { get; protected set; }
        public Stm8ErrorCode ErrorCode { get; set; }

        protected BaseStm8GamingCommand(byte functionCommand, byte length,Guid commandId) : base(ReportIds.Stm8Command,commandId)
        {
            MainCommand = MainCommands.Main;
            FunctionCommand = functionCommand;
            Length = length;
        }

        /// <summary>
        /// Replies of four bytes or more are read as report id, length, main command and function.
        /// A byte 2 above MainCommands.Main marks an error frame: byte 2 is then the error code,
        /// and the echoed commands move to bytes 3 and 4.
        /// </summary>
        public void SetStm8ErrorCode(byte[] bytes)
        {
            if (bytes.Length <= 3) return;
            var reportId = bytes[0];
            var stm8Len = bytes[1];

            var testMainCommand = bytes[2];
            var testFnCommand = bytes[3];

            if (testMainCommand > MainCommands.Main)
            //Error
            {
                var errorCode = (Stm8ErrorCode) bytes[2];
                testMainCommand = bytes[3];
                testFnCommand = bytes[4];

                // These three errors are recorded even when the echoed command belongs to another
                // command.
                if (errorCode == Stm8ErrorCode.HEADSET_NOT_READY_REQUEST_STM_RESEND_LATER ||
                    errorCode == Stm8ErrorCode.BKP_READ_WRITE_ERROR ||
                    errorCode == Stm8ErrorCode.BTS_FW_UPDATE_ERROR)
                {
                    ErrorCode = errorCode;
                    return;
                }

                if (IsMatch(reportId, testMainCommand, testFnCommand))
                {
                    ErrorCode = errorCode;
                }
            }
            else
            {
                // A reply for a different command leaves ErrorCode unchanged.
                if (IsMatch(reportId, testMainCommand, testFnCommand))
                {
                    ErrorCode = Stm8ErrorCode.COMMAND_OK;
                }
            }
        }

        protected bool IsMatch(byte reportId, byte mainCmd, byte functionCmd)
        {
            return ReportId == reportId && MainCommand == mainCmd && FunctionCommand == functionCmd;
        }
    }
}
