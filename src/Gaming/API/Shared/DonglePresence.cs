/*
 * Dongle presence, where Found and NotFound alias Present and NotPresent.
 */
namespace Gaming.API.Shared
{
	public enum DonglePresence
	{
		Present=0,
		NotPresent=1,
		Found = Present,
		NotFound = NotPresent
	}
}
