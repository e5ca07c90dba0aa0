/*
 * Maps names to factory delegates: Register stores a factory under a name, and Resolve runs it
 * again on every call and casts the result to the requested type.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.CommonTools.CSI
{
    public interface IDIContainer
    {
        T Resolve<T>(string name);
    }

    /// <summary>
    /// Creates objects by registered name; an unknown name throws.
    /// </summary>
    public class DIContainer : IDIContainer
    {
        private readonly Dictionary<string, Func<object>> m_factories = new Dictionary<string, Func<object>>();

        public void Register<T>(string name, Func<T> factory)
        {
            // Wrapping the typed factory as Func<object> lets one dictionary hold factories of
            // every type; registering a name again replaces the earlier factory.
            m_factories[name] = () => factory();
        }

        public T Resolve<T>(string name)
        {
            Func<object> factory;
            if (!m_factories.TryGetValue(name, out factory))
            {
                throw new KeyNotFoundException("Nothing is registered under the name " + name);
            }
            // Names match case-sensitively, and a T that does not fit the created object's type
            // throws InvalidCastException.
            return (T)factory();
        }
    }
}
