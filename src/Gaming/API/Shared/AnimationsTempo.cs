/*
 * Five tempo steps, 0 to 4. The speed names are aliases, and Medium equals Normal.
 */
namespace Gaming.API.Shared
{
	public enum AnimationsTempo
	{
		Level1 = 0,
		Level2 = 1,
		Level3 = 2,
		Level4 = 3,
		Level5 = 4,
		Slowest = Level1,
		Slow = Level2,
		Normal = Level3,
		Fast = Level4,
		Fastest = Level5,
		Medium = Level3
	}
}
