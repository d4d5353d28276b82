using System.Reflection;
using Gaming.API.Shared;

namespace Gaming.Controllers.Utils
{
    /// <summary>
    /// The version of the service's API, which is the version of the service itself.
    /// </summary>
    public static class ApiInformation
    {
        public static FwVersion GetApiVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return new FwVersion(version.Major, version.Minor, version.Build);
        }
    }
}
