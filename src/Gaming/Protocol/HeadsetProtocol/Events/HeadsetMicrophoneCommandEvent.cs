/*
 * Parses the microphone state report, which the mic queries and setters share, into a MicState.
 * Also defines IHeadsetCommandEvent, the Match-then-Deserialize contract that the events and
 * several commands use.
 */
using System.Runtime.ConstrainedExecution;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class HeadsetMicCommandEvent : IHeadsetCommandEvent
    {
        public bool Match(byte[] bytes)
        {
            // Checks for only 4 bytes, but Deserialize reads up to index 8, so a matched reply
            // shorter than 9 bytes throws there.
            if (bytes.Length > 3
                && bytes[0] == ReportIds.MicrophoneState
                && bytes[1] == GeneralSubCommands.MicrophoneState)
            {
                return true;
            }

            return false;
        }

        public object Deserialize(byte[] bytes)
        {
            var returnObject = new MicState();
            byte newReportId = bytes[0];
            byte reportIdForHeadset = bytes[1];
            byte reportIdForMicState = bytes[2];
            
            byte setState = bytes[3];
            byte mute = bytes[4];
            byte gain = bytes[5];
            byte statusA = bytes[6];
            byte statusB = bytes[7];
            byte requestType = bytes[8];

            // Any other state value leaves MuteState as MicState initialises it.
            if (setState == GeneralCommandValues.MicrophoneStateValues.Muted)
            {
                returnObject.MuteState = true;
            }
            else if (setState == GeneralCommandValues.MicrophoneStateValues.Unmuted)
            {
                returnObject.MuteState = false;
            }

            // Reinterpreted as signed; e.g. 0xF6 gives -10, matching the low-byte encoding that
            // SetHeadsetMicGainCommand sends.
            returnObject.Gain = (sbyte)gain;
            returnObject.StatusA = statusA;
            returnObject.StatusB = statusB;
            returnObject.RequestType = requestType;

            return returnObject;
        }

    }

    public interface IHeadsetCommandEvent
    {
        /// <summary>
        /// The Deserialize implementations shown do not recheck what Match tests, so callers call
        /// Match first.
        /// </summary>
        bool Match(byte[] bytes);
        object Deserialize(byte[] bytes);
    }
}
