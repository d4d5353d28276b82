/*
 * Event data carrying the new dongle presence. The value is fixed at construction because its
 * setter is private.
 */
using System;


namespace Gaming.API.Shared
{
	public class DonglePresenceChangedEventArgs : EventArgs
	{
		public DonglePresence Pressence { get; private set; }

		public DonglePresenceChangedEventArgs(DonglePresence pressence)
		{
			Pressence = pressence;
		}
	}
}
