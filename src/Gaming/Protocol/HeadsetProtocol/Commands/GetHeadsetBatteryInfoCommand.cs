/*
 * Polls the headset battery state. It parses the reply with the same
 * HeadsetBatteryStatusCommandEvent that handles unsolicited battery events, so polled and pushed
 * data share one format.
 */
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol.Events;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetHeadsetBatteryInfoCommand : BaseAvneraGamingGetCommand
    {
        private HeadsetBatteryStatusCommandEvent batteryStatusCommandEvent;

        public GetHeadsetBatteryInfoCommand() : base(ReportIds.HeadsetBatteryStatus,  new Guid("2fc5c3b5-d6c8-4f77-af57-4db41e76299c"))
        {
            batteryStatusCommandEvent = new HeadsetBatteryStatusCommandEvent();
        }

        /// <summary>
        /// Two-byte request: the report id followed by a zero.
        /// </summary>
        public override byte[] Serialize()
        {
            // Function allows for retries in the firmware, but shouldn't be needed so set to 0
            byte end = 0x00;
            
            return new byte[]
            {
                ReportId,
                end
            };
        }

        public override object Deserialize(byte[] bytes)
        {
            return batteryStatusCommandEvent.Deserialize(bytes);
        }

        /// <summary>
        /// Any report with the battery report id is taken as the reply.
        /// </summary>
        public override bool Match(byte[] bytes)
        {
            return batteryStatusCommandEvent.Match(bytes);
        }
    }
}
