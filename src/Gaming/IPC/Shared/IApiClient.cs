using System;

namespace Gaming.IPC.Shared
{
    /// <summary>
    /// Callers dispose the client when finished; EventReceived carries server-pushed event names
    /// with untyped payloads read through GetData.
    /// </summary>
    public interface IApiClient : IDisposable
    {
        /// <summary>
        /// Event triggerd when new data comes from the server
        /// </summary>
        event EventHandler<EventReceivedEventArgs> EventReceived;


        /// <summary>
        /// Send a message to the server but do not wait for response
        /// </summary>
        void SendMessage(IMessage message);


        /// <summary>
        /// Send a message to the server and wait for response
        /// </summary>
        T SendMessage<T>(IMessage message);
    }
}
