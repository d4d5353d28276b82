/*
 * Five brightness steps, 0 to 4, with Lowest to Highest as aliases.
 */
namespace Gaming.API.Shared
{
	public enum BrightnessLevel
	{
		Level1 = 0,
		Level2 = 1,
		Level3 = 2,
		Level4 = 3,
		Level5 = 4,
		Lowest = Level1,
		Low = Level2,
		Medium = Level3,
		High = Level4,
		Highest = Level5
	}
}
