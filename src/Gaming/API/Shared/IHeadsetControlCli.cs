/*
 * Declares power-saving mode get and set calls and a settings reset, each returning a SendError.
 */
using Gaming.Protocol.BaseProtocol;

namespace Gaming.API.Shared
{
	public interface IHeadsetControlCli
	{
		SendError SetPowerSavingsMode(int powerSavingsMode);

		SendError GetPowerSavingsMode(out int powerSavingsMode);

		SendError ResetUserSettings();
	}
}
