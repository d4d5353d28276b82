using Gaming.Protocol.HeadsetProtocol;
using System.Collections.Generic;

namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// A dictionary
    /// </summary>
    public interface IInitialValues : IDictionary<ValueName, IInitialValue>
    {
        /// <summary>
        /// Whether all values are set
        /// </summary>
        /// <value>Whether all values are set</value>
        bool AllSet { get; }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        void SetValue(ValueName name, object value);

        /// <summary>
        /// Sets the result.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="result">The command result</param>
        void SetResult(ValueName name, CommandResult result);

        /// <summary>
        /// Sets the queue.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        void SetQueue(ValueName name, object value);

        /// <summary>
        /// gets value.
        /// </summary>
        /// <param name="name">The name.</param>
        object GetValue(ValueName name);

        /// <summary>
        /// gets value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        T GetValue<T>(ValueName name);

        /// <summary>
        /// Clears all values
        /// </summary>
        void ClearAll();
    }
}
