using Gaming.Device.Devices;
using Gaming.IPC.Message;
using Gaming.Protocol.BaseProtocol;
using System;

namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// Controller that can handle events, sets  a protocol and recives devices
    /// </summary>
    public interface IPipeServerController
    {
        /// <summary>
        /// Delegate a controller calls to send a named event with its message data to clients.
        /// </summary>
        Action<string, MessageDatas> RaiseEventDelegate { get; set; }

        IGamingProtocol Protocol { get; }

        IGamingDevice Device { get; }

        /// <summary>
        /// Attaches the device the controller talks to; RemoveDevice detaches it.
        /// </summary>
        void SetDevice(IGamingDevice device);
        void RemoveDevice();
    }
}
