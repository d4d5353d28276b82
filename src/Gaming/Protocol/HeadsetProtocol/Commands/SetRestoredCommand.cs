/*
 * Asks the STM8 controller to restore the animation, the brightness or both, as a six-byte frame
 * with Length 4 whose payload is a two-bit mask.
 */
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetRestoredCommand : BaseStm8GamingSetCommand
    {
        public bool RestoreAnimation { get; set; }

        public bool RestoreBrightness { get; set; }

        public SetRestoredCommand(bool restoreAnimation, bool restoreBrightness) : base(FunctionCommands.Restore, 4, new Guid("b92ea52e-e34e-4825-9590-b32d17a24fd6"))
        {
            RestoreAnimation = restoreAnimation;
            RestoreBrightness = restoreBrightness;
        }
        public override byte[] Serialize()
        {
            byte restore = 0;
            // Bit 0 is animation and bit 1 is brightness, so both give 0x03, animation alone gives
            // 0x01 and neither gives 0x00.
            if (RestoreAnimation) restore |= 0x01;
            if (RestoreBrightness) restore |= 0x02;
            return new byte[]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                restore,
                ResponseLengths.AckNack
            };
        }
    }
}
