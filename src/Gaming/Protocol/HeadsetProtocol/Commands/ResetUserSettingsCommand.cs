using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class ResetUserSettingsCommand : BaseStm8GamingSetCommand
    {
        /// <summary>
        /// The ResetUserSettings function code (0x0B) is passed in as the main command byte.
        /// </summary>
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
                0x03 // ack
            };
        }
    }
}
