using Gaming.API.Shared;
using Gaming.Protocol.HeadsetProtocol;

namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// Sends equalizer settings to the device
    /// </summary>
    public interface IEqualizerControl
    {
        /// <summary>
        /// Sends the equalizer control.
        /// </summary>
        /// <param name="equalizerControl">The equalizer control.</param>
        /// <param name="isSystem">if set to <c>true</c> [is system].</param>
        /// <returns></returns>
        CommandResult SendSetEqualizerControl(EqualizerControl equalizerControl, bool isSystem);
    }
}
