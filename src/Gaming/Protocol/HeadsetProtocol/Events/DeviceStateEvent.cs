/*
 * Recognises an STM8 animation report and parses it into a RawAnimation. Match requires at least
 * 15 bytes, report id Stm8Command, MainLedResponse in the length byte, and Main and GetAnimation
 * in bytes 2 and 3. Deserialize then reads fixed offsets 4 to 13.
 */
using Gaming.API.Shared;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class DeviceStateEvent : IHeadsetCommandEvent
    {
        public bool Match(byte[] bytes)
        {
            if (bytes.Length > 14 && bytes[0] == ReportIds.Stm8Command && bytes[1] == ResponseLengths.MainLedResponse)
            {
                if (bytes[2] == MainCommands.Main && bytes[3] == FunctionCommands.GetAnimation)
                {
                    return true;
                }
            }
            return false;
        }

        public object Deserialize(byte[] bytes)
        {
            var stm8ReportId = bytes[0];
            var length = bytes[1];
            var mainCommand = bytes[2];
            var functionCommand = bytes[3];
            var animation = bytes[4];
            var tempo = bytes[5];
            var colorA_red = bytes[6];
            var colorA_green = bytes[7];
            var colorA_blue = bytes[8];
            var colorB_red = bytes[9];
            var colorB_green = bytes[10];
            var colorB_blue = bytes[11];
            var zoneIndexf = bytes[12];
            var check = bytes[13];
            // Colours use the three-argument LedColor constructor, so no fourth value is taken
            // from the report.
            var colorA = new LedColor(colorA_red, colorA_green, colorA_blue);
            var colorB = new LedColor(colorB_red, colorB_green, colorB_blue);
            // Arguments go in as bytes 4, 12, 5 and 13, followed by the two colours.
            var returnObject = new RawAnimation(animation, zoneIndexf, tempo, check, colorA, colorB);

            return returnObject;
        }
    }

}
