using System.Collections.Generic;

namespace SOLRATRA.FX.Core.Profile
{
    /// <summary>
    /// Each operation reports success or failure through its Constant.Result return value, so
    /// callers must check it before using any out parameter.
    /// </summary>
    public interface IProfileOperations
    {
        /// <summary>
        ///  get max num of profiles
        /// </summary>
        Constant.Result GetMaxNumberOfProfiles(out int maxNumOfProfiles);

        /// <summary>
        /// get profiles
        /// </summary>
        Constant.Result GetProfiles(out IList<Profile> profiles);

        /// <summary>
        /// activate profile
        /// </summary>
        Constant.Result ActivateProfile(int profileID);

        /// <summary>
        /// save profile
        /// </summary>
        Constant.Result SaveProfile(Profile profile);
    }
}
