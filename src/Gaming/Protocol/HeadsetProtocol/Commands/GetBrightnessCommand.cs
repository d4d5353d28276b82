/*
 * STM8 get command that asks for the current value and reads it back as a single byte.
 */
using Gaming.Protocol.BaseProtocol;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetBrightnessCommand : BaseStm8GamingGetCommand
    {
        public GetBrightnessCommand() :
            base(FunctionCommands.GetCurrent, ResponseLengths.AckNack, new Guid("ce0b0563-c9eb-48c3-a062-6c5631226737"))
        {
        }

        /// <summary>
        /// Builds a five-byte request: report id, length, main command, function, then
        /// ResponseLengths.AckNack as the last byte.
        /// </summary>
        public override byte[] Serialize()
        {
            return new byte[5]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                ResponseLengths.AckNack
            };
        }

        /// <summary>
        /// The value sits at index 4, right after the four header bytes.
        /// </summary>
        public override object Deserialize(byte[] bytes)
        {
            return bytes[4];
        }

        /// <summary>
        /// Byte 1, the length, is not compared.
        /// </summary>
        public override bool Match(byte[] bytes)
        {
            var reportId = bytes[0];
            var mainCommand = bytes[2];
            var functionCommand = bytes[3];

            return reportId == ReportId && mainCommand == MainCommand && functionCommand == FunctionCommand;
        }
    }
}
