using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvriNia.Container
{
    /// <summary>
    /// The container behind Caliburn's IoC. A type is answered by its registration; any other
    /// concrete class (view models, [ContainerObject] classes) is made anew on each request,
    /// through its widest public constructor with the parameters resolved the same way.
    /// </summary>
    public class AppContainer
    {
        private readonly Dictionary<Type, Func<object>> _registrations = new Dictionary<Type, Func<object>>();

        public void Instance<T>(T instance)
        {
            _registrations[typeof(T)] = () => instance;
        }

        /// <summary>The factory runs on every request, so what it reads is always current.</summary>
        public void Handler<T>(Func<T> factory)
        {
            _registrations[typeof(T)] = () => factory();
        }

        /// <summary>Made on the first request, then shared.</summary>
        public void Singleton<T>()
        {
            var made = new Lazy<object>(() => Build(typeof(T)));
            _registrations[typeof(T)] = () => made.Value;
        }

        public object GetInstance(Type type, string key)
        {
            Func<object> registration;
            if (_registrations.TryGetValue(type, out registration))
                return registration();
            if (type.IsAbstract || type.IsInterface)
                throw new InvalidOperationException("Nothing is registered for " + type);
            return Build(type);
        }

        public IEnumerable<object> GetAllInstances(Type type)
        {
            return new[] { GetInstance(type, null) };
        }

        private object Build(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var args = constructor.GetParameters().Select(p => GetInstance(p.ParameterType, null)).ToArray();
            return constructor.Invoke(args);
        }

        /// <summary>Makes and starts every StartupTask class of the assembly.</summary>
        public void RunStartupTasks(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => typeof(StartupTask).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract))
                ((StartupTask)GetInstance(type, null)).Start();
        }
    }
}
