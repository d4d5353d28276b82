/*
 * Sets LED brightness through the STM8 controller as a six-byte frame with Length 4, either
 * temporarily or not.
 */
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetBrightnessCommand: BaseStm8GamingSetCommand
    {
        public byte Brightness { get; set; }

        public SetBrightnessCommand(byte brightness, bool isTemporary) : base(FunctionCommands.SetBrightness, 4, new Guid("b7c0f58e-0a02-4cd8-a4bd-3c9ad5c567a7"))
        {
            // Both modes keep SetBrightness in the main-command byte. Temporary mode sets the
            // function byte to SetBrightnessTemporary and CommandDuration to 15; otherwise the
            // function byte stays 0 and the duration is 130.
            if (isTemporary)
            {
                FunctionCommand = FunctionCommands.SetBrightnessTemporary;
                CommandDuration = 15;
            }
            else
            {
                CommandDuration = 130;
            }
            Brightness = brightness;
        }

        public override byte[] Serialize()
        {
            return new byte[]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                Brightness,
                ResponseLengths.AckNack
            };
        }
    }
}
