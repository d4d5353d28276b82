/*
 * Read-only view of a device's name and description text.
 */
namespace Gaming.API.Shared
{
	public interface IDeviceDescription
	{
		string DeviceName { get; }
		string Description { get; }
	}
}
