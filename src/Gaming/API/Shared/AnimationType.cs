/*
 * Numbers the animation kinds. Every name after SingleColor is an alias sharing an earlier value,
 * and the value 6 has no name.
 */
namespace Gaming.API.Shared
{
	public enum AnimationType
	{
		Off = 0,
		Pulsing = 1,
		Breathing = 2,
		Morphing = 3,
		Spectrum = 4,
		Arrow = 5,
		SingleColor = 7,
		Static = SingleColor,
		Monochrome = SingleColor,
		Pulse = Pulsing,
		Blink = Morphing,
		none = Off,
		pulse = Pulsing,
		breathing = Breathing,
		gradient = Morphing,
		Stable = SingleColor
	}
}
