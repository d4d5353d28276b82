/*
 * Event data carrying the new headset presence. The constructor fixes it because the setter is
 * private.
 */
using System;

namespace Gaming.API.Shared
{
	public class HeadsetPresenceChangedEventArgs : EventArgs
	{
		public HeadsetPresence Pressence { get; private set; }

		public HeadsetPresenceChangedEventArgs(HeadsetPresence pressence)
		{
			Pressence = pressence;
		}
	}
}
