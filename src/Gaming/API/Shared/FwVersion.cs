/*
 * Holds the mutable major, minor and build numbers of a firmware version.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gaming.API.Shared
{
	public class FwVersion
	{
		public int Major { get; set; }
		public int Minor { get; set; }
		public int Build { get; set; }

		public FwVersion(int major, int minor, int build)
		{
			Major = major;
			Minor = minor;
			Build = build;
		}

		/// <summary>
		/// System.Version throws when any part is negative, so this works only for non-negative
		/// numbers.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public System.Version ToVersion()
		{
			return new System.Version(Major, Minor, Build);
		}

		[ExcludeFromCodeCoverage]
		public override string ToString()
		{
			// Prints dotted parts, for example 1.2.3.
			return string.Format("{0}.{1}.{2}", Major, Minor, Build);
		}
	}
}
