/*
 * Sends an LED animation to the STM8 controller as one 15-byte frame with Length 13. The payload
 * holds the zones, animation type, two RGB colours, tempo and an options byte, followed by the
 * requested reply length. The constructor chooses temporary or non-temporary mode. Serialize
 * scales each colour's channels by that colour's Brightness through LedColor.AdjustForBrightness
 * at send time, so the stored colours stay unscaled.
 */
using Gaming.API.Shared;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetLedAnimationCommand : BaseStm8GamingSetCommand
    {
        public byte ZoneIndexes { get; }
        public byte Tempo { get; }
        public AnimationType AnimationType { get; }
        public LedColor ColorA { get; }
        public LedColor ColorB { get; }

        public SetLedAnimationCommand(byte zoneIndexes, byte tempo, AnimationType animationType, LedColor colorA, LedColor colorB, bool isTemporary) : base(FunctionCommands.SetAnimation, 13, new Guid("4e706575-d723-40ea-960e-1df3339b669c"))
        {
            // Both modes keep SetAnimation in the main-command byte. Temporary mode sets the
            // function byte to SetAnimationTemporary and CommandDuration to 25; otherwise the
            // function byte stays 0 and the duration is 150.
            if (isTemporary)
            {
                FunctionCommand = FunctionCommands.SetAnimationTemporary;
                CommandDuration = 25;
            }
            else
            {
                CommandDuration = 150;
            }
            ZoneIndexes = zoneIndexes;
            Tempo = tempo;
            AnimationType = animationType;
            ColorA = colorA;
            ColorB = colorB;
        }

        public override byte[] Serialize()
        {
            byte anim = (byte)AnimationType;
            // This command always sends the options byte as 0.
            byte options = 0x00;

            byte colorA_red = LedColor.AdjustForBrightness(ColorA.Brightness, ColorA.Red);
            byte colorA_green = LedColor.AdjustForBrightness(ColorA.Brightness, ColorA.Green);
            byte colorA_blue = LedColor.AdjustForBrightness(ColorA.Brightness, ColorA.Blue);
            byte colorB_red = LedColor.AdjustForBrightness(ColorB.Brightness, ColorB.Red);
            byte colorB_green = LedColor.AdjustForBrightness(ColorB.Brightness, ColorB.Green);
            byte colorB_blue = LedColor.AdjustForBrightness(ColorB.Brightness, ColorB.Blue);

            
            // The payload offsets match those GetLedAnimationCommand reads back: zone at 4, type
            // at 5, colour A at 6 to 8, colour B at 9 to 11, tempo at 12 and options at 13.
            return new byte[]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                ZoneIndexes,
                anim,
                colorA_red,
                colorA_green,
                colorA_blue,
                colorB_red,
                colorB_green,
                colorB_blue,
                Tempo,
                options,
                ResponseLengths.AckNack,
            };
        }
    }
}
