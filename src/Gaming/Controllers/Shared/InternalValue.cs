namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// Internal value initial set
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class InternalValue<T> : IInternalValue<T>
    {
        #region Public Properties

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public T Value { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is set.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is set; otherwise, <c>false</c>.
        /// </value>
        public bool IsSet { get; private set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the initial value.
        /// </summary>
        /// <param name="initialValue">The initial value.</param>
        public void SetInitialValue(IInitialValue initialValue)
        {
            // When the source is unset, Value keeps its previous contents and only IsSet changes,
            // so a stale Value can remain behind an unset flag.
            if (initialValue.IsSet)
                Value = (T)initialValue.GetValue();
            IsSet = initialValue.IsSet;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetValue(T value)
        {
            this.Value = value;
            IsSet = true;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Value is left in place; callers must check IsSet rather than rely on Value being
            // reset.
            IsSet = false;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            if (!IsSet)
                return "Unset";

            // Throws NullReferenceException when T is a reference type and Value was set to null.
            return Value.ToString();
        }
        #endregion
    }
}
