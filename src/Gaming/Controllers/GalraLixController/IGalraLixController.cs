using Gaming.Controllers.Shared;

namespace Gaming.Controllers.GalraLixController
{
    /// <summary>
    /// The pipe controller MainController serves under this name.
    /// </summary>
    public interface IGalraLixController : IPipeServerController
    {
    }
}
