/*
 * Parses the master volume and chat mix status report into MasterVolumeChatMixStatus. Match checks
 * only the report id. Deserialize reads four bytes at positions given by GeneralSubCommands
 * constants and widens each to an int.
 */
namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class HeadsetMasterVolumeChatMixStatusCommandEvent : IHeadsetCommandEvent
    {
        public bool Match(byte[] bytes)
        {
            if (bytes.Length > 0 && bytes[0] == ReportIds.MasterVolumeChatMixStatus)
            {
                return true;
            }

            return false;
        }

        public object Deserialize(byte[] bytes)
        {
            var returnObject = new MasterVolumeChatMixStatus();

            // Match does not check the length, so a report shorter than the largest of these
            // positions throws here.
            var resetVolumeConstraint = bytes[GeneralSubCommands.ResetVolumeConstraint];
            var masterVolumeGain = bytes[GeneralSubCommands.MasterVolumeGain];
            var chatMixCv = bytes[GeneralSubCommands.ChatMixCv];
            var chatMixDv = bytes[GeneralSubCommands.ChatMixDv];

            returnObject.ResetVolumeConstraint = (int)resetVolumeConstraint;
            returnObject.MasterVolumeGain = (int)masterVolumeGain;
            returnObject.ChatMixCv = (int)chatMixCv;
            returnObject.ChatMixDv = (int)chatMixDv;

            return returnObject;
        }
    }
}
