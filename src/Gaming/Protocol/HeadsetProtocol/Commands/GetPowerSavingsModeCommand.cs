/*
 * Asks the STM8 controller for the auto-off time and returns byte 4 of the reply as an int. The
 * request puts GetAutoOffTime in the main-command byte and asks for an AckNack-length reply. Match
 * accepts replies that echo the report id and both command bytes.
 */
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetPowerSavingsModeCommand : BaseStm8GamingGetCommand
    {
        public GetPowerSavingsModeCommand() : base(FunctionCommands.GetAutoOffTime, ResponseLengths.AckNack, new Guid("402b63ce-9867-4cc7-b045-8e2e0a605b08"))
        {
        }

        public override byte[] Serialize()
        {
            return new byte[]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                ResponseLengths.AckNack
            };
        }

        public override object Deserialize(byte[] bytes)
        {
            // Returned as a boxed int rather than a byte; a reply shorter than 5 bytes throws.
            return (int)bytes[4];
        }

        public override bool Match(byte[] bytes)
        {
            // Throws on fewer than 4 bytes; the length byte is not compared.
            var reportId = bytes[0];
            var mainCommand = bytes[2];
            var functionCommand = bytes[3];

            if (reportId == ReportId && mainCommand == MainCommand && functionCommand == FunctionCommand)
            {
                return true;
            }

            return false;
        }
    }
}
