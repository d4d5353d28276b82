/*
 * Decoded battery report: charge status plus voltage in millivolts, already scaled by the parser,
 * with a readable form for logging.
 */
using Gaming.API.Shared;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Protocol.HeadsetProtocol
{
    [ExcludeFromCodeCoverage]
    public class HeadsetBatteryInfo
    {
        public BatteryStatus BatteryStatus { get; set; }

        public int Voltage { get; set; }

        public override string ToString()
        {
            return $"Battery status: {BatteryStatus} - Battery voltage: {Voltage}mV";
        }
    }
}
