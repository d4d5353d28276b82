/*
 * Holds one lighting animation as plain data: the target zone indexes, the tempo, the animation
 * type and two colors. The shorter constructors chain to the five-argument one and fill any color
 * not given with a default LedColor, whose channels are all zero.
 */
namespace Gaming.API.Shared
{
	public class Animation : IAnimation
	{
		public int[] ZoneIndexes { get; set; }

		public AnimationsTempo Tempo { get; set; }

		public AnimationType AnimationType { get; set; }

		public LedColor ColorA { get; set; }

		public LedColor ColorB { get; set; }

		public Animation(
			int[] zoneIndexes,
			AnimationsTempo tempo,
			AnimationType animationType) : this(
				zoneIndexes,
				tempo,
				animationType,
				new LedColor(),
				new LedColor())
		{
		}

		public Animation(
			int[] zoneIndexes,
			AnimationsTempo tempo,
			AnimationType animationType,
			LedColor colorA) : this(
				zoneIndexes,
				tempo,
				animationType,
				colorA,
				new LedColor())
		{
		}

		public Animation(
			int[] zoneIndexes,
			AnimationsTempo tempo,
			AnimationType animationType,
			LedColor colorA,
			LedColor colorB)
		{
			ZoneIndexes = zoneIndexes;
			Tempo = tempo;
			AnimationType = animationType;
			ColorA = colorA;
			ColorB = colorB;
		}

		/// <summary>
		/// Leaves every property at its default, so ZoneIndexes stays null until set.
		/// </summary>
		public Animation()
		{
		}
	}
}
