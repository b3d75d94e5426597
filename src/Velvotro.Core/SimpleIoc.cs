/*
 * A static IoC holds one SimpleContainer that maps a pair of service type and IDoc to a factory. A
 * null IDoc is the global slot, and any other IDoc gets its own slot. A registration holds a fixed
 * object, an object built on first resolve and then reused, or an object built at registration
 * time. BuildInstance picks the public constructor with the most parameters. It fills each
 * argument from the container, trying the given IDoc first, then the global slot, and passing null
 * when neither has a handler. Registering the same pair twice keeps the first handler.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Velvotro.Core
{
    public static class IoC
    {
        /// <summary>
        /// The container registers itself, so classes it builds can take SimpleContainer as a
        /// constructor argument.
        /// </summary>
        public static readonly SimpleContainer Container;

        static IoC()
        {
            Container = new SimpleContainer();
            Container.RegisterInstance<SimpleContainer>(Container);
        }

        #region Public

        public static T Get<T>(IDoc tab = null) where T : class
        {
            // Get throws in three cases: no handler exists for the pair, the handler returns null,
            // or the handler returns an object that is not a T.
            var result = Container.GetInstance(typeof(T), tab) as T;
            if (result == null)
            {
                throw new System.NullReferenceException("result");
            }
            return result;
        }

        public static T Create<T>(IDoc tab = null)
        {
            // A new object is built on each call and is not registered; T itself needs no handler,
            // and constructor arguments with no handler are passed as null.
            return (T)Container.BuildInstance(typeof(T), tab);
        }
        #endregion
    }

    public sealed class SimpleContainer
    {
        private readonly ConcurrentDictionary<(Type, IDoc), Func<SimpleContainer, object>> _entries = new ConcurrentDictionary<(Type, IDoc), Func<SimpleContainer, object>>();

        public void RegisterInstance<TService>(object implementation)
        {
            RegisterHandler(typeof(TService), null, container => implementation);
        }

        public void RegisterInstance<TService>(object implementation, IDoc tab)
        {
            RegisterHandler(typeof(TService), tab, container => implementation);
        }

        public void RegisterInstance<TService>(IDoc tab)
        {
            RegisterInstance<TService, TService>(tab);
        }

        public void RegisterInstance<TInterface, TImpl>(IDoc tab)
        {
            object instance = null;
            // The object is built on the first resolve, and later resolves of this pair return the
            // same captured object.
            RegisterHandler(typeof(TInterface), tab, container => instance ?? (instance = container.BuildInstance(typeof(TImpl), tab)));
        }

        public void RegisterInstance(Type interfaceType, Type implementationType, IDoc tab)
        {
            object instance = null;
            RegisterHandler(interfaceType, tab, container => instance ?? (instance = container.BuildInstance(implementationType, tab)));
        }

        public void CreateAndRegister<TService>(IDoc tab)
        {
            CreateAndRegister<TService, TService>(tab);
        }

        public void CreateAndRegister<TInterface, TImpl>(IDoc tab)
        {
            // The object is built immediately, so its constructor arguments must already be
            // registered at this point or they arrive as null.
            var instance = BuildInstance(typeof(TImpl), tab);
            RegisterHandler(typeof(TInterface), tab, container => instance);
        }

        public void CreateAndRegister(Type interfaceType, Type implementationType, IDoc tab)
        {
            var instance = BuildInstance(implementationType, tab);
            RegisterHandler(interfaceType, tab, container => instance);
        }

        public void RegisterInstance(Type service, IDoc tab, object implementation)
        {
            RegisterHandler(service, tab, container => implementation);
        }

        public void RegisterSingleton<TService>()
        {
            object singleton = null;
            RegisterHandler(typeof(TService), null, container => singleton ?? (singleton = container.BuildInstance(typeof(TService), null)));
        }

        public void RegisterSingleton<TInterface, TImpl>()
        {
            object singleton = null;
            RegisterHandler(typeof(TInterface), null, container => singleton ?? (singleton = container.BuildInstance(typeof(TImpl), null)));
        }

        public void RegisterSingleton(Type service, Type implementation)
        {
            object singleton = null;
            RegisterHandler(service, null, container => singleton ?? (singleton = container.BuildInstance(implementation, null)));
        }

        public void RegisterSingleton(Type service, IDoc tab, Type implementation)
        {
            object singleton = null;
            RegisterHandler(service, tab, container => singleton ?? (singleton = container.BuildInstance(implementation, tab)));
        }

        public void RegisterHandler(Type service, IDoc tab, Func<SimpleContainer, object> handler)
        {
            // GetOrAdd keeps any existing handler, so a second registration for the same pair is
            // ignored; call UnregisterHandler first to replace it.
            _entries.GetOrAdd((service, tab), key => handler);
        }

        public void UnregisterHandler<T>(IDoc tab)
        {
            UnregisterHandler(typeof(T), tab);
        }

        public void UnregisterHandler(Type service, IDoc tab)
        {
            _entries.TryRemove((service, tab), out _);
        }

        public T GetInstance<T>(IDoc tab) where T : class
        {
            return GetInstance(typeof(T), tab) as T;
        }

        public object GetInstance(Type service, IDoc tab)
        {
            // The lookup is exact: a miss under a specific IDoc does not fall back to the global
            // slot here. Only constructor arguments get that fallback.
            if (!_entries.TryGetValue((service, tab), out var handler))
                return null;

            return handler(this);
        }

        public bool HasHandler(Type service, IDoc tab)
        {
            return _entries.ContainsKey((service, tab));
        }

        public object BuildInstance(Type type, IDoc tab = null)
        {
            var args = DetermineConstructorArgs(type, tab);

            // When the chosen constructor has no parameters, or the type has no public
            // constructor, args is empty and the parameterless overload is used.
            return args.Length == 0
                ? Activator.CreateInstance(type)
                : Activator.CreateInstance(type, args);
        }

        private object[] DetermineConstructorArgs(Type implementation, IDoc tab)
        {
            var constructor = SelectEligibleConstructor(implementation);

            // For example, a constructor (ILogger log) built under tab T looks up (ILogger, T),
            // then (ILogger, null), and passes null if both are missing.
            return constructor?.GetParameters()
                       .Select(info => GetInstance(info.ParameterType, tab) ?? GetInstance(info.ParameterType, null))
                       .ToArray()
                   ?? Array.Empty<object>();
        }

        private static ConstructorInfo SelectEligibleConstructor(Type type)
        {
            // Only constructors declared on the type itself count; when two have the same number
            // of parameters, reflection order decides which one wins.
            return type.GetTypeInfo().DeclaredConstructors
                .Where(c => c.IsPublic)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
        }
    }
}
