using System;

namespace VellaTia.Common
{
    /// <summary>
    /// Creates a handler for a product instance according to its URI scheme.
    /// </summary>
    public interface IProductInstanceDispatcher<T>
    {
        /// <summary>
        /// Register the factory for a scheme, replacing any earlier one.
        /// </summary>
        void Register(string scheme, Func<Uri, T> factory);

        /// <summary>
        /// Create a handler through the factory of the URI's scheme; null when the scheme has no registration.
        /// </summary>
        T Resolve(Uri productInstance);
    }
}
