/*
 * Reads button reports: byte 1 is the button and byte 2 its state. Both are cast straight to enums
 * without a range check, so undefined values pass through as plain numbers.
 */
using Gaming.Protocol.BaseProtocol;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class ButtonCommandEvent : IGamingCommandEvent
    {
        public byte ReportId { get { return ReportIds.ButtonEvent; } }

        public object Deserialize(byte[] bytes)
        {
            var button = bytes[1];
            var state = bytes[2];

            return new ButtonState { Button = (ButtonType)button, EqState = (EqState)state };
        }

        public bool Match(byte[] bytes)
        {
            return bytes[0] == ReportId;
        }
    }
}
