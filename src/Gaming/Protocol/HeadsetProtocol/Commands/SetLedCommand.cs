/*
 * Sets one static colour on the given zones through the STM8 controller as a ten-byte frame with
 * Length 8. The colour is scaled by its own Brightness when serialized.
 */
using Gaming.API.Shared;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetLedCommand : BaseStm8GamingSetCommand
    {
        public LedColor Color { get; }
        public byte ZoneIndexes { get; }
        public SetLedCommand(byte zoneIndexes, LedColor color, bool isGame = false): base(FunctionCommands.SetLed, 8, new Guid("117ba6da-2c1c-46fe-a747-3354f2b3635c"))
        {
            // Only the game path gets a CommandDuration; otherwise it stays 0.
            if (isGame) CommandDuration = 80;
            Color = color;
            ZoneIndexes = zoneIndexes;
            // Overrides the STM8 default, so this set command goes out without waiting for a
            // reply.
            ExpectReply = false;
        }

        public override byte[] Serialize()
        {
            byte red = LedColor.AdjustForBrightness(Color.Brightness, Color.Red);
            byte green = LedColor.AdjustForBrightness(Color.Brightness, Color.Green);
            byte blue = LedColor.AdjustForBrightness(Color.Brightness, Color.Blue);
            // The second of the two trailing zeros sits where other STM8 frames carry the
            // requested reply length.
            byte zero = 0x00;

            return new byte[]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                ZoneIndexes,
                red,
                green,
                blue,
                zero,
                zero
            };
        }
    }
}
