/*
 * Marks the application as started (0) or stopped (1).
 */
namespace Gaming.API.Shared
{
	public enum ApplicationState
	{
		Started = 0,
		Stopped = 1
	}
}
