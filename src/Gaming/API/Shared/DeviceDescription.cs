using System.Diagnostics.CodeAnalysis;

namespace Gaming.API.Shared
{
	/// <summary>
	/// Both strings may be null; string.Format prints null as empty text, so ToString still
	/// succeeds.
	/// </summary>
	public class DeviceDescription : IDeviceDescription
	{
		public string DeviceName { get; set; }

		public string Description { get; set; }

		#region Overrides of Object

		/// <summary>
		///     Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		///     A string that represents the current object.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		[ExcludeFromCodeCoverage]
		public override string ToString()
		{
			return string.Format("DeviceName: {0} - Description: {1}", DeviceName, Description);
		}

		#endregion
	}
}
