/*
 * Sets who controls the equalizer. Headset and Status both alias HeadsetHasControl, which is 0.
 */
namespace Gaming.API.Shared
{
	public enum EqualizerControl
	{
		HeadsetHasControl=0,
		ApplicationHasControl=1,
		Headset = HeadsetHasControl,
		Status = HeadsetHasControl,
	}
}
