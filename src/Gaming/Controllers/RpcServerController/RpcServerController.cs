/*
 * Owns a collection of RPC server controllers and a long-running background task that runs the RPC
 * service from construction onward. Device attach and detach calls go to every registered
 * controller, and the indexer exposes a controller by name. Dongle warnings go through the same
 * wrapper on a thread-pool task, and any fault there is only logged.
 */
using Gaming.Controllers.Shared;
using Gaming.Device.Devices;
using Gaming.IPC.RpcServer;
using NLog;
using System;
using System.Threading.Tasks;

namespace Gaming.Controllers.RpcServerController
{
    public class RpcServerController : IDisposable
    {
        private static readonly Logger logger = LogManager.GetLogger("MainController");
        private Wrapper wrapper;
        private Task rpcServiceTask;
        private RpcServerCollection rpcServerCollection = new RpcServerCollection();

        public RpcServerController()
        {
            wrapper = new Wrapper();
            // The service starts as soon as the object is built, before any controller is
            // registered or Start is called.
            this.StartRpcServiceTask();
        }

        public void Start()
        {
            rpcServerCollection.Start();
        }

        public bool ContainsServer(string name)
        {
            return rpcServerCollection.ContainsKey(name);
        }

        public void RegisterController(IRpcServerController controller)
        {
            rpcServerCollection.RegisterController(controller);
        }

        private void RunRpcService()
        {
            wrapper?.StartRpcSevice();
            logger.Info( $"{nameof(RpcServerController)}: The RPC Service has exited {{result}}." );
        }

        private void StartRpcServiceTask()
        {
            // LongRunning asks for a dedicated thread, since RunRpcService blocks while the
            // service runs; the continuation fires only on fault and logs the inner exception's
            // message when there is one, otherwise the outer message.
            this.rpcServiceTask= Task.Factory.StartNew( RunRpcService, TaskCreationOptions.LongRunning );
            this.rpcServiceTask.ContinueWith((o) =>
                                                {
                                                    if( o.Exception != null )
                                                        logger.Error( o.Exception.InnerException == null ? $"{nameof(Gaming.Controllers.RpcServerController)} exception: {o.Exception.Message}." :
                                                                                                        $"{nameof(Gaming.Controllers.RpcServerController)} exception: {o.Exception.InnerException.Message}." );
                                                }, TaskContinuationOptions.OnlyOnFaulted );
        }

        /// <summary>
        /// Stops and disposes each registered server but does not touch the wrapper or the RPC
        /// service task.
        /// </summary>
        public void Dispose()
        {
            if (rpcServerCollection != null)
                rpcServerCollection.Dispose();
        }

        private void ShowMultipleDongleWarn()
        {
            wrapper?.RaiseEvent("DongleWarningEvent", " ");
        }

        public void ShowMultipleDongleWarning()
        {
            // The event is raised off the caller's thread and the caller does not wait, so a
            // failure shows up only in the log.
            Task.Run( ShowMultipleDongleWarn).ContinueWith((o) =>
            {
                if( o.Exception != null )
                    logger.Error( o.Exception.InnerException == null ? $"{nameof(ShowMultipleDongleWarning)} exception: {o.Exception.Message}." :
                                                                    $"{nameof(ShowMultipleDongleWarning)} exception: {o.Exception.InnerException.Message}." );
            }, TaskContinuationOptions.OnlyOnFaulted );
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name; ContainsServer checks first.
        /// </summary>
        public IConnectionChanged this[string name] { get { return rpcServerCollection[name]; } }

        public void SetDevice(IGamingDevice device)
        {
            // The null-conditional makes the comparison false when the collection is null, an
            // empty collection is skipped, and null entries are passed over.
            if( rpcServerCollection?.Count>0 )
            {
                foreach (var controller in rpcServerCollection.Values)
                {
                    controller?.SetDevice(device);
                }
            }
        }

        public void RemoveDevice()
        {
            if( rpcServerCollection?.Count > 0 )
            {
                foreach (var controller in rpcServerCollection.Values)
                {
                    controller?.RemoveDevice();
                }
            }
        }
    }
}
