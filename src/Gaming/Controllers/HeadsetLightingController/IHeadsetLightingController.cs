using Gaming.Controllers.Shared;

namespace Gaming.Controllers.HeadsetLightingController
{
    /// <summary>
    /// The pipe controller MainController serves under this name.
    /// </summary>
    public interface IHeadsetLightingController : IPipeServerController
    {
    }
}
