/*
 * Read-only view of an animation's zones, tempo, type and two colors.
 */
namespace Gaming.API.Shared
{
	public interface IAnimation
	{
		int[] ZoneIndexes { get; }

		AnimationsTempo Tempo { get; }

		AnimationType AnimationType { get; }

		LedColor ColorA { get; }

		LedColor ColorB { get; }
	}
}
