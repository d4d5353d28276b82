/*
 * An RGB color with a brightness byte that defaults to 255. A static helper scales one channel by
 * a brightness.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.API.Shared
{
	public struct LedColor
	{
		public byte Red { get; private set; }

		public byte Green { get; private set; }

		public byte Blue { get; private set; }

		public byte Brightness { get; private set; }

		public LedColor(byte red, byte green, byte blue, byte brightness = 255)
		{
			Red = red;
			Green = green;
			Blue = blue;
			Brightness = brightness;
		}

		public static byte AdjustForBrightness(byte brightness, byte colorValue)
		{
			var result = Convert.ToSingle(colorValue);

			// Because a brightness of 0 is raised to 1, the branch below always runs, and a value
			// of 255 comes out as 1 instead of unscaled.
			if (brightness == 0)
			{
				brightness = 1;
			}

			if (brightness > 0)
			{
				// For example, brightness 128 and value 200 give about 100.39, which the byte cast
				// truncates to 100.
				result = brightness/255f*(colorValue/255f)*255.0f; // Multiply by dividing floats by 255.
			}

			return (byte) result;
		}

		[ExcludeFromCodeCoverage]
		public override string ToString()
		{
			// Prints 0x followed by two hex digits each for red, green, blue and brightness, for
			// example 0xFF000080.
			return string.Format(
				"0x{0}{1}{2}{3}",
				Red.ToString("X2"),
				Green.ToString("X2"),
				Blue.ToString("X2"),
				Brightness.ToString("X2"));
		}
	}
}
