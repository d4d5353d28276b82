/*
 * Pairs a battery state with a level. ToString prints the state's enum name and the level followed
 * by a percent sign.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gaming.API.Shared
{
	public class HeadsetBatteryStatus
	{
		public BatteryStatus BatteryStatus { get; set; }

		public int Level { get; set; }

		[ExcludeFromCodeCoverage]
		public override string ToString()
		{
			return string.Format("Battery status: {0} - Level: {1}%", BatteryStatus, Level);
		}
	}
}
