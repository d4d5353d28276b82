/*
 * Parses battery reports into a HeadsetBatteryInfo; both the battery event and the battery poll
 * command use it.
 */
using Gaming.API.Shared;
using Gaming.Protocol.BaseProtocol;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class HeadsetBatteryStatusCommandEvent : IGamingCommandEvent
    {
        public byte ReportId { get { return ReportIds.HeadsetBatteryStatus; } }

        public object Deserialize(byte[] bytes)
        {
            var status = bytes[1];
            var voltageHigh = bytes[2];
            var voltageLow = bytes[3];
            // Bytes 2 and 3 form a big-endian value in units of 10 mV; for example, 0x01, 0x9A
            // gives 410, so Voltage is 4100 mV.
            var voltage = (voltageHigh << 8) + voltageLow;

            var batteryStatus = (BatteryStatus)status;

            int realVoltage = voltage * 10;

            return new HeadsetBatteryInfo
            {
                BatteryStatus = batteryStatus,
                Voltage = realVoltage
            };
        }

        public bool Match(byte[] bytes)
        {
            return bytes[0] == ReportId;
        }
    }
}
