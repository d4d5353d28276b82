/*
 * Describes a named controller that can be started, stopped and disposed, reports connection
 * changes through IConnectionChanged, and exposes its protocol and a device that can be set or
 * removed.
 */
using Gaming.API.Shared;
using Gaming.Device.Devices;
using Gaming.IPC.Message;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using System;

namespace Gaming.Controllers.Shared
{
    public interface IRpcServerController : IConnectionChanged, IDisposable
    {
        void Start();
        void Stop();

        string Name { get; }
        IGamingProtocol Protocol { get; }
        IGamingDevice Device { get; }

        void SetDevice(IGamingDevice device);

        void RemoveDevice();

    }
}
