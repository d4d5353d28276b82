/*
 * Declares queries for dongle and headset presence, battery state, and four firmware or API
 * versions.
 */
namespace Gaming.API.Shared
{
	public interface IHeadsetStateCli
	{
		DonglePresence GetDonglePressenceString();

		string GetHeadsetPressenceString();

		string GetHeadsetBatteryStatusString();

		/// <summary>
		/// Returns the battery state and level through out parameters, alongside an int.
		/// </summary>
		int GetHeadsetBatteryStatusString2(
			out BatteryStatus batteryStatus,
			out int level);

		/// <summary>
		/// Each version query also hands back an int through res.
		/// </summary>
		FwVersion GetLedEngineFwVersionString(out int res);

		FwVersion GetApiVersionString(out int res);

		FwVersion GetDongleFwVersionString(out int res);

		FwVersion GetHeadsetFwVersionString(out int res);
	}
}
