using Gaming.Controllers.Shared;

namespace Gaming.Controllers.GameSettingsController
{
    /// <summary>
    /// The pipe controller MainController serves under this name.
    /// </summary>
    public interface IGameSettingsController : IPipeServerController
    {
    }
}
