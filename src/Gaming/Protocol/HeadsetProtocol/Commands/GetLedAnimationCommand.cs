/*
 * Asks the STM8 controller for the current LED animation and turns the reply into a RawAnimation.
 * The request puts GetAnimation in the main-command byte and asks for a MainLedResponse-length
 * reply. Match accepts replies that echo the report id and both command bytes. Deserialize then
 * reads zone, animation type, two RGB colours, tempo and options from fixed offsets.
 */
using System;
using Gaming.API.Shared;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetLedAnimationCommand : BaseStm8GamingGetCommand
    {
        public GetLedAnimationCommand() : base(FunctionCommands.GetAnimation, ResponseLengths.AckNack, new Guid("9795d493-a67a-49f8-8541-7cca05a4f254"))
        {
        }

        public override byte[] Serialize()
        {
            // A 5-byte request with Length 3; the last byte is the requested reply length.
            return new byte[]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                ResponseLengths.MainLedResponse
            };
        }

        /// <summary>
        /// The reply needs at least 14 bytes, or indexing throws.
        /// </summary>
        public override object Deserialize(byte[] bytes)
        {
            var zone = bytes[4];
            var animationType = bytes[5];
            var colorA_red = bytes[6];
            var colorA_green = bytes[7];
            var colorA_blue = bytes[8];
            var colorB_red = bytes[9];
            var colorB_green = bytes[10];
            var colorB_blue = bytes[11];
            var tempo = bytes[12];
            var options = bytes[13];
            // The fourth LedColor argument is fixed at 255 for both colours rather than read from
            // the reply.
            var colorA = new LedColor(colorA_red, colorA_green, colorA_blue, 255);
            var colorB = new LedColor(colorB_red, colorB_green, colorB_blue, 255);
            // Arguments go in as bytes 4, 12, 5 and 13, followed by the two colours.
            return new RawAnimation(zone, tempo, animationType, options, colorA, colorB);
        }

        /// <summary>
        /// The length byte is not checked. At least 4 bytes are required.
        /// </summary>
        public override bool Match(byte[] bytes)
        {
            var stm8ReportId = bytes[0];
            var mainCommand = bytes[2];
            var functionCommand = bytes[3];

            if (stm8ReportId == ReportId && mainCommand == MainCommand && functionCommand == FunctionCommand)
            {
                return true;
            }

            return false;
        }
    }
}
