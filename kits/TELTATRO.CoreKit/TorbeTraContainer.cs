using System;
using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    /// <summary>
    /// The application's services by type: Resolve creates each (by its parameterless constructor) once
    /// and gives that one from then on.
    /// </summary>
    public class TorbeTraContainer
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static TorbeTraContainer Shared { get; } = new TorbeTraContainer();

        public T Resolve<T>() where T : new()
        {
            lock (_services)
            {
                if (!_services.TryGetValue(typeof(T), out object service))
                {
                    service = _services[typeof(T)] = new T();
                }
                return (T)service;
            }
        }
    }
}
