using System.Diagnostics.CodeAnalysis;

namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// Summary description for HasLinkChangedEventArgs
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class HasLinkChangedEventArgs : System.EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether this instance has link.
        /// </summary>
        /// <value><c>true</c> if this instance has link; otherwise, <c>false</c>.</value>
        public bool HasLink { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="HasLinkChangedEventArgs" /> class.
        /// </summary>
        /// <param name="hasLink">if set to <c>true</c> [has link].</param>
        public HasLinkChangedEventArgs(bool hasLink)
        {
            HasLink = hasLink;
        }

        #endregion
    }
}
