/*
 * Event data carrying a battery status object. Unlike the other event arguments, its property has
 * a public setter.
 */
using System;

namespace Gaming.API.Shared
{
	public class HeadsetBatteryStateChangedEventArgs : EventArgs
	{
		public HeadsetBatteryStatus BatteryState { get; set; }

		public HeadsetBatteryStateChangedEventArgs(HeadsetBatteryStatus batteryState)
		{
			BatteryState = batteryState;
		}
	}
}
