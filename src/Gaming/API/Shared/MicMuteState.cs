// ReSharper disable InconsistentNaming

namespace Gaming.API.Shared
{
	/// <summary>
	/// Values are spaced as bit flags 4 and 8 rather than running in sequence.
	/// </summary>
	public enum MicMuteState
	{
		Unmute		= 0,
		SoftMute	= 4,
		HardMute	= 8
	}
}
