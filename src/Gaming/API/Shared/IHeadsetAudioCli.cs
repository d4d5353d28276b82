using Gaming.Protocol.BaseProtocol;

namespace Gaming.API.Shared
{
	public interface IHeadsetAudioCli
	{
		/// <summary>
		/// Failures are reported through the returned SendError.
		/// </summary>
		SendError SetHeadsetMicMute(bool mute);

		/// <summary>
		/// Gets Headset MIC mute state
		/// </summary>
		SendError GetHeadsetMicMute(out byte micMuteState);

		/// <summary>
		/// Returns an int status, unlike the other members here, which return SendError.
		/// </summary>
		int SetHeadsetSidetoneGain(int sidetoneGain);

		SendError GetHeadsetSidetoneGain(out int sidetoneGain);
	}
}
