/*
 * Holds chat and in-game volume levels as doubles. ToString prints the chat level first, then the
 * game level, each followed by a percent sign.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gaming.API.Shared
{
	[ExcludeFromCodeCoverage]
	public class ChatMixLevel
	{
		public double InGameLevel { get; set; }

		public double ChatLevel { get; set; }

		[ExcludeFromCodeCoverage]
		public override string ToString()
		{
			return string.Format("Chat level {0}% - Game level {1}%", ChatLevel, InGameLevel);
		}
	}
}
