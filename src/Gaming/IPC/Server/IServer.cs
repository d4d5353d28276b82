using Gaming.Controllers.Shared;
using System;
using System.Collections.Generic;

namespace Gaming.IPC.Server
{
    public interface IServer : IDisposable
    {
        void Start();

        void Stop();

        string Name { get; }

        IPipeServerController Controller { get; }

        /// <summary>
        /// Links the controller to this server: its methods become callable and its events are sent.
        /// </summary>
        void RegisterController(IPipeServerController controller);
    }

    /// <summary>
    /// Servers are keyed by their Name, and Start and Stop act on every stored server.
    /// </summary>
    public interface IServerCollection : IDictionary<string, IServer>, IDisposable
    {
        void Start();

        void Stop();
    }
}
