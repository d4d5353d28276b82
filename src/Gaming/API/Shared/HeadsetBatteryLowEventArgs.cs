/*
 * Event data carrying a battery level, which only the constructor can set.
 */
using System;

namespace Gaming.API.Shared
{
	public class HeadsetBatteryLowEventArgs : EventArgs
	{
		public int BatteryLevel { get; private set; }

		public HeadsetBatteryLowEventArgs(int batteryLevel)
		{
			BatteryLevel = batteryLevel;
		}
	}
}
