/*
 * Names the lighting zones as int values. It has single-bit flags for a three-by-three-by-three
 * grid of positions, masks that OR those flags into sides, rows and depths, an all-zones mask, and
 * two headset codes with their own values.
 */
namespace Gaming.API.Shared
{
	/// <summary>
	/// Light locations for animation zones
	/// </summary>
	public enum LightLocation : int
	{
		Unknown = 0,
		/// <summary>
		/// In bits, 0x11 equals FRONT_LOWER_LEFT | FRONT_MIDDLE_CENTER, and TRON_BAR's 0x22 equals
		/// FRONT_LOWER_CENTER | FRONT_MIDDLE_RIGHT.
		/// </summary>
		HEADSET_ALIEN_HEAD = 0x11, /* the headset's zone bits, as sent to the device */
		TRON_BAR = 0x22,
		/// <summary>
		/// The flags go front, middle, rear, then lower, middle, upper, then left, center, right,
		/// so bit = 9*depth + 3*row + column. For example, MIDDLE_MIDDLE_CENTER is 9+3+1 = 13, and
		/// REAR_UPPER_RIGHT is 18+6+2 = 26.
		/// </summary>
		FRONT_LOWER_LEFT = (1 << 0),
		FRONT_LOWER_CENTER = (1 << 1),
		FRONT_LOWER_RIGHT = (1 << 2),
		FRONT_MIDDLE_LEFT = (1 << 3),
		FRONT_MIDDLE_CENTER = (1 << 4),
		FRONT_MIDDLE_RIGHT = (1 << 5),
		FRONT_UPPER_LEFT = (1 << 6),
		FRONT_UPPER_CENTER = (1 << 7),
		FRONT_UPPER_RIGHT = (1 << 8),
		MIDDLE_LOWER_LEFT = (1 << 9),
		MIDDLE_LOWER_CENTER = (1 << 10),
		MIDDLE_LOWER_RIGHT = (1 << 11),
		MIDDLE_MIDDLE_LEFT = (1 << 12),
		MIDDLE_MIDDLE_CENTER = (1 << 13),
		MIDDLE_MIDDLE_RIGHT = (1 << 14),
		MIDDLE_UPPER_LEFT = (1 << 15),
		MIDDLE_UPPER_CENTER = (1 << 16),
		MIDDLE_UPPER_RIGHT = (1 << 17),
		REAR_LOWER_LEFT = (1 << 18),
		REAR_LOWER_CENTER = (1 << 19),
		REAR_LOWER_RIGHT = (1 << 20),
		REAR_MIDDLE_LEFT = (1 << 21),
		REAR_MIDDLE_CENTER = (1 << 22),
		REAR_MIDDLE_RIGHT = (1 << 23),
		REAR_UPPER_LEFT = (1 << 24),
		REAR_UPPER_CENTER = (1 << 25),
		REAR_UPPER_RIGHT = (1 << 26),
		/// <summary>
		/// 0x7FFFFFF sets bits 0 through 26, which covers every single-zone flag from
		/// FRONT_LOWER_LEFT to REAR_UPPER_RIGHT.
		/// </summary>
		ALL = 0x7FFFFFF, /* all leds owned by the headset */
		/// <summary>
		/// Each side mask takes one column from all nine rows, so ALL_RIGHT is bits 2, 5, 8 and so
		/// on up to 26.
		/// </summary>
		ALL_RIGHT = (FRONT_LOWER_RIGHT | FRONT_MIDDLE_RIGHT | FRONT_UPPER_RIGHT | MIDDLE_LOWER_RIGHT | MIDDLE_MIDDLE_RIGHT | MIDDLE_UPPER_RIGHT | REAR_LOWER_RIGHT | REAR_MIDDLE_RIGHT | REAR_UPPER_RIGHT), /* all leds on the right */
		ALL_LEFT = (FRONT_LOWER_LEFT | FRONT_MIDDLE_LEFT | FRONT_UPPER_LEFT | MIDDLE_LOWER_LEFT | MIDDLE_MIDDLE_LEFT | MIDDLE_UPPER_LEFT | REAR_LOWER_LEFT | REAR_MIDDLE_LEFT | REAR_UPPER_LEFT), /* all leds on the left */
		/// <summary>
		/// ALL_UPPER is bits 6–8, 15–17 and 24–26, and ALL_LOWER is bits 0–2, 9–11 and 18–20.
		/// </summary>
		ALL_UPPER = (FRONT_UPPER_RIGHT | FRONT_UPPER_CENTER | FRONT_UPPER_LEFT | MIDDLE_UPPER_RIGHT | MIDDLE_UPPER_CENTER | MIDDLE_UPPER_LEFT | REAR_UPPER_RIGHT | REAR_UPPER_CENTER | REAR_UPPER_LEFT),
		ALL_LOWER = (FRONT_LOWER_RIGHT | FRONT_LOWER_CENTER | FRONT_LOWER_LEFT | MIDDLE_LOWER_RIGHT | MIDDLE_LOWER_CENTER | MIDDLE_LOWER_LEFT | REAR_LOWER_RIGHT | REAR_LOWER_CENTER | REAR_LOWER_LEFT),
		/// <summary>
		/// ALL_FRONT is bits 0 to 8 (0x1FF), and ALL_REAR is bits 18 to 26 (0x7FC0000).
		/// </summary>
		ALL_FRONT = (FRONT_UPPER_RIGHT | FRONT_UPPER_CENTER | FRONT_UPPER_LEFT | FRONT_MIDDLE_RIGHT | FRONT_MIDDLE_CENTER | FRONT_MIDDLE_LEFT | FRONT_LOWER_RIGHT | FRONT_LOWER_CENTER | FRONT_LOWER_LEFT),
		ALL_REAR = (REAR_UPPER_RIGHT | REAR_UPPER_CENTER | REAR_UPPER_LEFT | REAR_MIDDLE_RIGHT | REAR_MIDDLE_CENTER | REAR_MIDDLE_LEFT | REAR_LOWER_RIGHT | REAR_LOWER_CENTER | REAR_LOWER_LEFT)
	};
}
