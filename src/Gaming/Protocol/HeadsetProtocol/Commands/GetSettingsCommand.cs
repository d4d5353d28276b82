/*
 * Reads the headset settings byte from the STM8 controller and wraps it in HeadsetSettings, the
 * same type that SetSettingsCommand serializes back. The request puts GetSettings in the
 * main-command byte and asks for an AckNack-length reply. Replies are matched on report id plus
 * both command bytes.
 */
using Gaming.Protocol.HeadsetProtocol.Events;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetSettingsCommand : BaseStm8GamingGetCommand
    {
        public GetSettingsCommand() : base(FunctionCommands.GetSettings, ResponseLengths.AckNack, new Guid("82B58E4B-BC68-4AD1-8ED4-BF259D6AEB29"))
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
            // Only byte 4 is used. HeadsetSettings interprets its bits, where a set bit 0 means
            // LEDs off.
            return new HeadsetSettings(bytes[4]);
        }

        public override bool Match(byte[] bytes)
        {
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
