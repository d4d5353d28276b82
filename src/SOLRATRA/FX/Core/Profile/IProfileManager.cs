/*
 * Profile contract: query the profile limit, list profiles and save one, each call returning a
 * Result.
 */
namespace SOLRATRA.FX.Core.Profile
{
    using SOLRATRA.FX.Core.Constant;
    using System.Collections.Generic;

    public interface IProfileManager
    {
        Result GetMaxNumberOfProfiles(out int maxNumOfProfiles);

        Result GetProfiles(out IList<Profile> profiles);

        Result SaveProfile(Profile profile);
    }
}
