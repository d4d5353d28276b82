using System;

namespace Gaming.IPC.Shared
{
    /// <summary>
    /// Interface that describes a IPC Message that can be transferred between a client and a server
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Name that is used to identify a message
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Global unique id, that is used to identify a specific message
        /// </summary>
        Guid Id { get; }
    }
}
