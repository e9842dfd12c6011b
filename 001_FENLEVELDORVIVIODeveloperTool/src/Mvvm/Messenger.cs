using System;
using System.Collections.Generic;
using System.Linq;

namespace FENLEVEL.DORVIVIO.Mvvm.Wpf
{
    /// <summary>
    /// Passes messages between view models and views that do not know each other. Delivery is
    /// synchronous: NotifyColleagues returns after every callback registered for the message ran.
    /// </summary>
    public class Messenger
    {
        private class Callback
        {
            public object Target;
            public Type ParameterType;
            public Action<object> Invoke;
        }

        private readonly Dictionary<string, List<Callback>> m_callbacks = new Dictionary<string, List<Callback>>();

        public void Register(string message, Action callback)
        {
            Add(message, new Callback { Target = callback.Target, Invoke = p => callback() });
        }

        public void Register<T>(string message, Action<T> callback)
        {
            Add(message, new Callback { Target = callback.Target, ParameterType = typeof(T), Invoke = p => callback((T)p) });
        }

        /// <summary>
        /// Removes every callback whose target is the given object.
        /// </summary>
        public void UnregisterAll(object target)
        {
            lock (m_callbacks)
            {
                foreach (var list in m_callbacks.Values)
                {
                    list.RemoveAll(c => ReferenceEquals(c.Target, target));
                }
            }
        }

        public void NotifyColleagues(string message)
        {
            NotifyColleagues(message, null);
        }

        /// <summary>
        /// A callback that takes a parameter gets it when it is of the callback's type (or null
        /// for a reference type); one that takes none is called either way.
        /// </summary>
        public void NotifyColleagues(string message, object parameter)
        {
            List<Callback> callbacks;
            lock (m_callbacks)
            {
                List<Callback> list;
                if (!m_callbacks.TryGetValue(message, out list))
                    return;
                // A copy, since callbacks may register or unregister while they run.
                callbacks = list.ToList();
            }

            foreach (var callback in callbacks)
            {
                if (callback.ParameterType == null
                    || (parameter == null ? !callback.ParameterType.IsValueType : callback.ParameterType.IsInstanceOfType(parameter)))
                {
                    callback.Invoke(parameter);
                }
            }
        }

        private void Add(string message, Callback callback)
        {
            lock (m_callbacks)
            {
                List<Callback> list;
                if (!m_callbacks.TryGetValue(message, out list))
                {
                    m_callbacks[message] = list = new List<Callback>();
                }
                list.Add(callback);
            }
        }
    }
}
