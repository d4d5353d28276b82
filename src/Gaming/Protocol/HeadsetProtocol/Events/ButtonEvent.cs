/*
 * Recognises two unsolicited headset reports, turns them into typed values and raises a .NET event
 * for each. HeadsetButtonEvent accepts ButtonEvent reports whose byte 1 is one of three button
 * codes. EqStateEvent accepts EqualizerControl reports that carry the EQ lock subcommand.
 * Deserialize does not recheck what Match tests, and handlers run synchronously before the value
 * is returned.
 */
namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class HeadsetButtonEvent : IHeadsetCommandEvent
    {
        public event ButtonEventHandler ButtonEvent;

        public bool Match(byte[] bytes)
        {
            // Needs at least 2 bytes. Only Power, Eq and VoidMicFunction pass, so after a
            // successful Match, Deserialize only sees those three codes.
            if(bytes.Length>1 && bytes[0] == ReportIds.ButtonEvent && (bytes[1] == GeneralSubCommands.Power ||
                bytes[1] == GeneralSubCommands.Eq || bytes[1] == GeneralSubCommands.VoidMicFunction))
            {
                return true;
            }

            return false;
        }

        public object Deserialize(byte[] bytes)
        {
            byte reportIdForHeadset = bytes[0];
            byte buttonCode = bytes[1];
            var btnType = (ButtonType)buttonCode;
            // Raised before returning; with no subscribers, only the return value carries the
            // button.
            ButtonEvent?.Invoke(btnType);
            return btnType;
        }

    }

    public class EqStateEvent : IHeadsetCommandEvent
    {
        public event EqControlHandler EqControlEvent;

        public bool Match(byte[] bytes)
        {
            // Requires 4 bytes, which covers every index Deserialize reads.
            if (bytes.Length > 3 && bytes[0] == ReportIds.EqualizerControl && bytes[1] == GeneralSubCommands.EQLockAndUnlockHandle)
            {
                return true;
            }

            return false;
        }

        public object Deserialize(byte[] bytes)
        {
            byte reportIdForHeadset = bytes[0];
            byte eqSubCommand = bytes[1];
            byte eqState = bytes[2];
            byte eqIndex = bytes[3];
            // A byte is never below 0; only PcEqLock (0) and PcEqUnlock (1) pass this check.
            if (eqState < 0 || eqState > 1)
                return null;
            EqControlEvent?.Invoke((EqState)eqState);
            return (EqState)eqState;
        }

    }
}
