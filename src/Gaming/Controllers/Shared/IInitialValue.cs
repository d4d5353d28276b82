using Gaming.Protocol.HeadsetProtocol;

namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// Interface for a initial value
    /// </summary>
    public interface IInitialValue
    {
        /// <summary>
        /// Gets a value indicating whether this instance is set.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is set; otherwise, <c>false</c>.
        /// </value>
        bool IsSet { get;  }

        /// <summary>
        /// Gets a value indicating whether this instance is queued.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is queued; otherwise, <c>false</c>.
        /// </value>
        bool IsQueued { get; set; }

        /// <summary>
        /// Undo what was queued.
        /// </summary>
        void DequeuedValue();

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The value.</returns>
        object GetValue();

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>The value.</returns>
        T GetValue<T>();

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();

        /// <summary>
        /// Sets the result.
        /// </summary>
        /// <param name="result">The result.</param>
        void SetResult(CommandResult result);

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        void SetValue(object value);

        /// <summary>
        /// Sets the queue.
        /// </summary>
        /// <param name="value">The value.</param>
        void SetQueue(object value);
    }
}
