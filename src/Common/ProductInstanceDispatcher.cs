/*
 * Keeps one factory per URI scheme and builds a handler by looking up the scheme of the given URI.
 */
using System;
using System.Collections.Generic;

namespace VellaTia.Common
{
    /// <inheritdoc />
    public class ProductInstanceDispatcher<T> : IProductInstanceDispatcher<T>
    {
        readonly Dictionary<string, Func<Uri, T>> _factories = new Dictionary<string, Func<Uri, T>>();

        /// <inheritdoc />
        public void Register(string scheme, Func<Uri, T> factory)
        {
            _factories[scheme] = factory;
        }

        /// <inheritdoc />
        public T Resolve(Uri productInstance)
        {
            Func<Uri, T> factory;
            // Uri lower-cases its scheme and the dictionary compares keys exactly, so a scheme
            // registered with capitals never resolves.
            return _factories.TryGetValue(productInstance.Scheme, out factory) ? factory(productInstance) : default(T);
        }
    }
}
