using System;
using System.Linq;

namespace VellaTia.Common
{
    /// <summary>
    /// Base of the factories that create a T from the classes of the derived factory's assembly.
    /// </summary>
    public class Factory<T>
    {
        /// <summary>
        /// Create an instance of the class of that name that is a T, built with the arguments.
        /// </summary>
        /// <param name="typeName">The class name, such as "RegistryHarvester".</param>
        /// <param name="args">The constructor's arguments.</param>
        /// <returns>The new instance; null when the assembly has no such class.</returns>
        public T Create(string typeName, params object[] args)
        {
            var type = GetType().Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == typeName && !t.IsAbstract && typeof(T).IsAssignableFrom(t));
            return type == null ? default(T) : (T)Activator.CreateInstance(type, args);
        }
    }
}
