/*
 * Keeps RPC server controllers in a dictionary keyed by each controller's name and passes start,
 * stop and dispose calls on to every registered controller.
 */
using Gaming.Controllers.Shared;
using System;
using System.Collections.Generic;

namespace Gaming.Controllers.RpcServerController
{
    public interface IRpcServerCollection : IDictionary<string, IRpcServerController>, IDisposable
    {
        void RegisterController(IRpcServerController controller);

        void Start();

        void Stop();
    }

    public class RpcServerCollection : Dictionary<string, IRpcServerController>, IRpcServerCollection
    {
        public void RegisterController(IRpcServerController controller)
        {
            // Dictionary.Add throws ArgumentException when another controller already has this
            // name, so names must be unique; a null name also throws.
            this.Add(controller.Name, controller);
        }

        public void Start()
        {
            // Controllers start in the dictionary's enumeration order, and one that throws ends
            // the loop, so the ones after it are not started.
            foreach (var controller in this.Values)
            {
                controller.Start();
            }
        }

        public void Stop()
        {
            foreach (var controller in this.Values)
            {
                controller.Stop();
            }
        }

        public void Dispose()
        {
            // Each server is stopped before disposal.
            foreach (var controller in this.Values)
            {
                controller.Stop();
                controller.Dispose();
            }
        }
    }
}
