using System;

namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// Indicates that the object has the posibility to trigger a connection ChangedEvent
    /// </summary>
    public interface IConnectionChanged
    {
        /// <summary>
        /// The bool argument carries the new connection state.
        /// </summary>
        event EventHandler<bool> ConnectionChanged;
    }
}
