/*
 * Sends the STM8 ResetUserSettings request as five bytes with Length 3. Unlike the Avnera set
 * commands, it keeps the default of expecting a reply and asks for an AckNack-length one.
 */
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class ResetUserSettingsCommand : BaseStm8GamingSetCommand
    {
        public ResetUserSettingsCommand() : base(FunctionCommands.ResetUserSettings, ResponseLengths.AckNack, new Guid("cc844811-4be8-4bbb-a698-84490adc4341"))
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
    }
}
