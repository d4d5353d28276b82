namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// Internal value type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IInternalValue<T>
    {
        /// <summary>
        /// Read Value only when IsSet is true.
        /// </summary>
        T Value { get; }

        bool IsSet { get; }

        /// <summary>
        /// Copies both the flag and, when set, the value; the stored object must be castable to T
        /// or the cast throws.
        /// </summary>
        void SetInitialValue(IInitialValue initialValue);

        void SetValue(T value);

        void Clear();
    }
}
