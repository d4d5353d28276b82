/*
 * Parses the headset battery report. HeadsetBatteryStatus and HeadsetBatteryLevel share the id
 * 0x67, so each such report passes both Match methods. The two classes differ only in which byte
 * they read: the status at GeneralSubMessageResultRange.Location and the level one byte after it.
 */
using Gaming.API.Shared;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class HeadsetBatteryStatusEvent : IHeadsetCommandEvent
    {
        public bool Match(byte[] bytes)
        {
            if (bytes.Length > 0 && bytes[0] == ReportIds.HeadsetBatteryStatus)
            {
                return true;
            }
            return false;
        }

        public object Deserialize(byte[] bytes)
        {
            int headsetBatteryCharging = bytes[GeneralSubMessageResultRange.Location];
            
            // The byte is cast straight to BatteryStatus with no range check.
            BatteryStatus headsetBatteryStatus = (BatteryStatus)headsetBatteryCharging;
            return headsetBatteryStatus;
        }
    }

    public class HeadsetBatteryLevelEvent : IHeadsetCommandEvent
    {
        public bool Match(byte[] bytes)
        {
            if (bytes.Length > 0 && bytes[0] == ReportIds.HeadsetBatteryLevel)
            {
                return true;
            }
            return false;
        }

        public object Deserialize(byte[] bytes)
        {
            // Returned as a boxed byte, not an int.
            byte headsetBatteryLevel = bytes[GeneralSubMessageResultRange.Location + 1];
            return headsetBatteryLevel;
        }
    }
}
