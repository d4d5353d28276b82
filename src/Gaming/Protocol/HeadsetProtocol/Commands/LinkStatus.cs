/*
 * Link states decoded from the link-mask byte of a link status reply.
 */
namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public enum LinkStatus : int
    {	
        Invalid = 0x00,
		LinkActive = 0x01,
		Pair = 0x02,
		Search = 0x03,
		Standby = 0x04,
		ReSync = 0x05,
		Scan = 0x06,
		TestMode = 0x07,
		PairCancel = 0x08,
		ActiveSearch = 0x09,
		Reserved = 0x0A,
		ActivePair = 0x0B,
		others = 0x0C,
		NoLink = 0x0D,
		/// <summary>
		/// These aliases share values, so converting 1 or 0 back to a name may give either name.
		/// </summary>
		InSync = LinkActive,
		KeySyncInit = Invalid
	}
}
