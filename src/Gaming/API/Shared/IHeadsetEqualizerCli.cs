/*
 * Declares calls to hand equalizer control to the application or the headset, plus logging.
 */
namespace Gaming.API.Shared
{
	public interface IHeadsetEqualizerCli
	{
		void SetEqualizerApplicationHasControl();

		void SetEqualizerHeadsetHasControl();

		void SetApplicationHasControl();

		void Log(string message);
	}
}
