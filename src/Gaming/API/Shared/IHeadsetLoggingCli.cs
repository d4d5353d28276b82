/*
 * Declares a single call that takes a log message string.
 */
namespace Gaming.API.Shared
{
	public interface IHeadsetLoggingCli
	{
		void Log(string message);
	}
}
