/*
 * Holds IPC servers in a dictionary keyed by each server's Name, and starts, stops or disposes all
 * the stored servers together in the dictionary's enumeration order.
 */
using Gaming.Controllers.Shared;
using System.Collections.Generic;

namespace Gaming.IPC.Server
{
    public class ServerCollection : Dictionary<string, IServer>, IServerCollection
    {
        public void RegisterController(IServer server, IPipeServerController controller)
        {
            server.RegisterController(controller);
            // A duplicate Name makes Add throw ArgumentException, so the server is not stored even
            // though it already holds the controller.
            Add(server.Name, server);
        }

        public void Start()
        {
            foreach (var server in Values)
            {
                server.Start();
            }
        }

        public void Stop()
        {
            foreach (var server in Values)
            {
                server.Stop();
            }
        }

        public void Dispose()
        {
            foreach (var server in Values)
            {
                // Each server is stopped before it is disposed.
                server.Stop();
                server.Dispose();
            }
        }
    }
}
